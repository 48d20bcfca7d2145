// The host's part, and no more: it builds the scenes that the Unity scenes would hold, hands in the trainer's
// agent_type, holds the keyboard axes, presses Play for a number of frames, and prints what a user would see.
//   roller agent_type=3 Horizontal=1 Vertical=0 steps=1500 seed=1
//   food count=5 seed=1
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;

/// <summary>
/// Chooses a scene from the first argument, reads the rest as key=value options, runs the scene for
/// a number of frames, then prints the food positions or, for the roller scene, the last frame's
/// label and each activated arena's agent with its episode rewards and last observations.
/// </summary>
public static class Program
{
    static void Main(string[] args)
    {
        // Skip(1) passes over the scene name, and each later argument splits at '='; an argument
        // without '=' has no p[1], and a key given twice makes ToDictionary throw.
        Dictionary<string, string> options = args.Skip(1).Select(a => a.Split('=')).ToDictionary(p => p[0], p => p[1]);
        string Option(string key, string value) => options.TryGetValue(key, out string given) ? given : value;
        // Seeded before anything is built, so the same seed repeats every Random.Range draw of the
        // run.
        UnityEngine.Random.InitState(int.Parse(Option("seed", "1")));

        // Only the word food selects the food scene; any other first argument, or none, runs the
        // roller scene.
        if (args.FirstOrDefault() == "food")
        {
            SmartFood[] food = BuildFood(int.Parse(Option("count", "5")));
            // One frame runs the pending Starts and one fixed step before the positions are read.
            Scene.Run(1);
            foreach (SmartFood piece in food)
            {
                Console.WriteLine($"{piece.gameObject.name} at {piece.transform.position}");
            }
            return;
        }

        AcademyManager academy = BuildRoller();
        if (options.ContainsKey("agent_type"))
        {
            // Set after the build but before the first frame; the tests show that without it the
            // prefab at index 0 is chosen.
            Academy.Instance.EnvironmentParameters.Set("agent_type", float.Parse(options["agent_type"]));
        }
        // Held for the whole run; an axis that is not set reads as 0 through Input.GetAxis.
        Input.axes["Horizontal"] = float.Parse(Option("Horizontal", "0"));
        Input.axes["Vertical"] = float.Parse(Option("Vertical", "0"));
        // At 0.02 s per fixed step, the default 1500 frames simulate 30 seconds.
        Scene.Run(int.Parse(Option("steps", "1500")));

        // GUI.labels is cleared each frame, so only the final frame's labels are printed.
        Console.WriteLine($"label: {string.Join(", ", GUI.labels.Select(l => l.text))}");
        GameObject[] activated = academy.Arenas.Where(a => a.activeSelf).ToArray();
        Console.WriteLine($"arenas activated: {activated.Length} of {academy.Arenas.Length}");
        foreach (GameObject arena in activated)
        {
            foreach (Agent agent in AgentsIn(arena))
            {
                // Episodes grouped by reward and sorted by it: rewards 1, 0, 1 print as "1 with
                // reward 0, 2 with reward 1".
                string rewards = string.Join(", ", agent.EpisodeRewards.GroupBy(r => r).OrderBy(g => g.Key).Select(g => $"{g.Count()} with reward {g.Key}"));
                Console.WriteLine($"{arena.name}: {agent.GetType().Name} at {agent.transform.localPosition}, {agent.CompletedEpisodes} episodes ended ({rewards})");
                Console.WriteLine($"  last observations: {string.Join(", ", agent.GetObservations().Select(o => o.ToString("F2")))}");
            }
        }
    }

    /// The training area: the Academy object with the five prefabs, and inactive arenas spaced apart.
    public static AcademyManager BuildRoller()
    {
        // Prefabs are kept under an inactive holder, where they never wake.
        GameObject prefabs = new GameObject("Prefabs");
        // Inactive in the hierarchy, the prefabs are also skipped by Scene.Active, so they never
        // Start, step or fall.
        prefabs.SetActive(false);
        AcademyManager academy = new GameObject("Academy").AddComponent<AcademyManager>();
        // Indexed by agent_type, and AgentsCount below is parallel to it: agent_type 3 selects the
        // discrete prefab and activates 4 arenas.
        academy.Agents = new[]
        {
            Prefab<RollerAgent_continous_vec>(prefabs, new ActionSpec(2)),
            Prefab<RollerAgent_continous_vis>(prefabs, new ActionSpec(2)),
            Prefab<RollerAgent_continous_vec_vis>(prefabs, new ActionSpec(2)),
            Prefab<RollerAgent_discrete>(prefabs, new ActionSpec(0, new[] { 3, 3 })),
            Prefab<RollerAgent_continous_discrete>(prefabs, new ActionSpec(2, new[] { 2, 2 })),
        };
        academy.AgentsCount = new[] { 2, 3, 1, 4, 5 };
        // Six arenas exceed the largest count of 5, so at least one always stays inactive.
        academy.Arenas = new GameObject[6];
        for (int i = 0; i < academy.Arenas.Length; i++)
        {
            GameObject arena = new GameObject("Arena " + i);
            arena.SetActive(false);
            // Arenas stand 20 apart on x and each floor is 10 wide, so the physics of one arena
            // never reaches a neighbour's floor.
            arena.transform.position = new Vector3(20 * i, 0, 0);
            // A floor 10 x 10 whose top is at y 0, and a target without a collider.
            Child(arena, "Floor", new Vector3(0, -0.5f, 0)).AddComponent<BoxCollider>().size = new Vector3(10, 1, 10);
            ArenaManager manager = arena.AddComponent<ArenaManager>();
            manager.AM = academy;
            // The target has no collider, so Physics.Simulate never lets a ball rest on it.
            manager.target = Child(arena, "Target", new Vector3(0, 0.5f, 0)).transform;
            academy.Arenas[i] = arena;
        }
        return academy;
    }

    /// A floor 20 x 20 with a few obstacle boxes, and the food.
    public static SmartFood[] BuildFood(int count)
    {
        Box("Floor", new Vector3(0, -0.5f, 0), new Vector3(20, 1, 20));
        Box("Obstacle", new Vector3(-4, 0.5f, -4), new Vector3(2, 1, 2));
        Box("Obstacle", new Vector3(4, 0.5f, 0), new Vector3(2, 1, 2));
        Box("Obstacle", new Vector3(0, 0.5f, 5), new Vector3(3, 1, 1));
        // Every piece starts at the origin with an 0.8 box; after one frame the tests find each
        // one clear of the obstacles and of the other pieces.
        return Enumerable.Range(0, count).Select(i => Box("Food " + i, Vector3.zero, new Vector3(0.8f, 0.8f, 0.8f)).AddComponent<SmartFood>()).ToArray();
    }

    /// The agents among the arena's children.
    public static Agent[] AgentsIn(GameObject arena)
    {
        // Only direct children are searched, and children without an Agent are dropped.
        return Enumerable.Range(0, arena.transform.childCount).Select(i => arena.transform.GetChild(i).GetComponent<Agent>()).Where(a => a != null).ToArray();
    }

    static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        GameObject child = new GameObject(name);
        // Setting the parent first keeps the world position, and then localPosition overrides it.
        child.transform.parent = parent.transform;
        child.transform.localPosition = localPosition;
        return child;
    }

    static GameObject Box(string name, Vector3 position, Vector3 size)
    {
        GameObject box = new GameObject(name);
        box.transform.position = position;
        box.AddComponent<BoxCollider>().size = size;
        return box;
    }

    /// <summary>
    /// A ball with a rigidbody, a unit box collider and the action spec that Decide uses to size
    /// the action buffers: the discrete spec gives no continuous values and an int array of 2.
    /// </summary>
    static GameObject Prefab<T>(GameObject holder, ActionSpec spec) where T : Agent, new()
    {
        GameObject ball = Child(holder, typeof(T).Name, Vector3.zero);
        ball.AddComponent<Rigidbody>();
        ball.AddComponent<BoxCollider>();
        ball.AddComponent<BehaviorParameters>().ActionSpec = spec;
        ball.AddComponent<T>();
        return ball;
    }
}
