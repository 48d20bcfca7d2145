/*
 * Tests the roller and food scenes as the example builds them. Play clears the static scene, fixes
 * the seed, builds the arenas, sets the trainer's parameter and the held axes, and then runs
 * frames. The tests check which prefab and arenas agent_type selects, where the spawned copies
 * stand, how a ball moves, earns reward 1 at the target and 0 when it falls, and whether food
 * lands clear of the obstacles and of the other pieces.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Unity.MLAgents;
using Xunit;

// The stand-in's scene is one static world.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class EnvironmentTests
{
    // The roller scene as the example builds it, with the trainer's agent_type and the held axes.
    static AcademyManager Play(int? agentType, float horizontal, float vertical, int frames)
    {
        // Clearing the scene also drops the Academy singleton, so a parameter set by an earlier
        // test does not carry over.
        Scene.Clear();
        // A fixed seed repeats the target and food draws on every run.
        UnityEngine.Random.InitState(1);
        AcademyManager academy = Program.BuildRoller();
        if (agentType.HasValue)
        {
            Academy.Instance.EnvironmentParameters.Set("agent_type", agentType.Value);
        }
        Input.axes["Horizontal"] = horizontal;
        Input.axes["Vertical"] = vertical;
        Scene.Run(frames);
        return academy;
    }

    [Theory]
    [InlineData(null, 0)]
    [InlineData(3, 3)]
    public void AgentTypePicksThePrefabAndActivatesItsArenas(int? agentType, int expected)
    {
        AcademyManager academy = Play(agentType, 0, 0, 1);

        Assert.Same(academy.Agents[expected], academy.SelectedAgent);
        // Arena i is expected active exactly when i is below the count: agent_type 3 has count 4,
        // giving true, true, true, true, false, false.
        Assert.Equal(academy.Arenas.Select((a, i) => i < academy.AgentsCount[expected]), academy.Arenas.Select(a => a.activeSelf));
        Assert.Equal((new Rect(10, 10, 80, 80), expected.ToString()), Assert.Single(GUI.labels));
    }

    [Fact]
    public void EachActivatedArenaSpawnsTheSelectedAgentOnItsFloor()
    {
        AcademyManager academy = Play(1, 0, 0, 1);

        foreach (GameObject arena in academy.Arenas)
        {
            Agent[] agents = Program.AgentsIn(arena);
            if (!arena.activeSelf)
            {
                Assert.Empty(agents);
                continue;
            }
            RollerAgent_continous_vis agent = Assert.IsType<RollerAgent_continous_vis>(Assert.Single(agents));
            // The spawned ball is a copy and never the prefab object itself.
            Assert.NotSame(academy.SelectedAgent, agent.gameObject);
            // The floor's top is at y 0 and the ball's box is 1 high, so it rests at y 0.5 above
            // its arena.
            Assert.Equal(arena.transform.position + new Vector3(0, 0.5f, 0), agent.transform.position);
            Assert.Same(arena.GetComponent<ArenaManager>().target, agent.target);
        }
    }

    [Theory]
    [InlineData(0, 9, 1f)]
    [InlineData(1, 9, 1f)]
    [InlineData(2, 8, 30f)]
    [InlineData(3, 9, 1f)]
    [InlineData(4, 9, 1f)]
    public void AgentMovesByTheAxesReachesTheTargetAndFalls(int agentType, int observationCount, float observedX)
    {
        // Horizontal 1 and Vertical -1 should push the ball toward +x and -z.
        AcademyManager academy = Play(agentType, 1, -1, 10);
        Agent agent = Assert.Single(Program.AgentsIn(academy.Arenas[0]));
        Transform ball = agent.transform;
        Transform target = academy.Arenas[0].GetComponent<ArenaManager>().target;

        // The held axes move the ball their way.
        Assert.True(ball.localPosition.x > 0.1f && ball.localPosition.z < -0.1f, ball.localPosition.ToString());

        // Reaching the target ends the episode with reward 1 and puts the target elsewhere within +-4.
        int ended = agent.CompletedEpisodes;
        // Putting the target on the ball forces a reach in the next frame.
        target.localPosition = ball.localPosition;
        Scene.Run(1);
        Assert.Equal(ended + 1, agent.CompletedEpisodes);
        Assert.Equal(1f, agent.EpisodeRewards.Last());
        Assert.True(Vector3.Distance(ball.localPosition, target.localPosition) > 0.01f);
        Assert.InRange(target.localPosition.x, -4f, 4f);
        Assert.InRange(target.localPosition.z, -4f, 4f);

        // Off the floor the ball falls; below y 0 the episode ends and the ball is back at rest.
        ball.localPosition = new Vector3(30, 0.5f, 0);
        Scene.Run(1);
        IReadOnlyList<float> observations = agent.GetObservations();
        Assert.Equal(observationCount, observations.Count);
        Assert.Equal(observedX, observations[0]);
        if (observationCount == 9)
        {
            Assert.All(observations, o => Assert.InRange(o, -1f, 1f));
        }
        // The loop stops once the fall ends the second episode, or after 50 frames.
        for (int frame = 0; frame < 50 && agent.CompletedEpisodes == ended + 1; frame++)
        {
            Scene.Run(1);
        }
        Assert.Equal(new[] { 1f, 0f }, agent.EpisodeRewards.Skip(ended));
        Assert.Equal(new Vector3(0, 0.5f, 0), ball.localPosition);
        Assert.Equal(Vector3.zero, agent.GetComponent<Rigidbody>().velocity);
    }

    [Theory]
    [InlineData(0)]
    [InlineData(4)]
    public void FoodLandsWhereItsBoxIsFreeAndGetNewPositionMovesIt(float arenaX)
    {
        Scene.Clear();
        UnityEngine.Random.InitState(1);
        SmartFood[] food = Program.BuildFood(40);
        // The food under an arena that may stand away from the origin.
        GameObject arena = new GameObject("Arena");
        // With x 4 the parent is off the origin, so placement must work in the arena's local
        // space.
        arena.transform.position = new Vector3(arenaX, 0, 0);
        foreach (SmartFood piece in food)
        {
            // Reparenting keeps the world origin, so each piece's local position becomes (-4, 0,
            // 0) before Start runs.
            piece.transform.parent = arena.transform;
        }
        Scene.Run(1);
        AssertFree(food);

        Vector3 before = food[0].transform.position;
        food[0].GetNewPosition();
        Assert.NotEqual(before, food[0].transform.position);
        AssertFree(food);
    }

    // Each piece within +-8 of its arena at y 0.5, its 0.8 box clear of the obstacles and the other pieces.
    static void AssertFree(SmartFood[] food)
    {
        foreach (SmartFood piece in food)
        {
            Vector3 local = piece.transform.localPosition;
            Assert.InRange(local.x, -8f, 8f);
            Assert.InRange(local.z, -8f, 8f);
            Assert.Equal(0.5f, local.y);
            Vector3 at = piece.transform.position;
            // Deactivated so that CheckBox, which sees only active colliders, does not count the
            // piece's own box.
            piece.gameObject.SetActive(false);
            // Half extents of 0.4 match the food's 0.8 box.
            Assert.False(Physics.CheckBox(at, new Vector3(0.4f, 0.4f, 0.4f)), at.ToString());
            piece.gameObject.SetActive(true);
        }
    }
}
