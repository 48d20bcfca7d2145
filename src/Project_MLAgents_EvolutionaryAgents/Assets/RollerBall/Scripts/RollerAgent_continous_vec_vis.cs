using UnityEngine;
using Unity.MLAgents;
using Unity.MLAgents.Sensors;
using Unity.MLAgents.Actuators;

/// <summary>
/// Observes 8 unscaled floats: two local positions of 3 values each, plus velocity x and z.
/// </summary>
public class RollerAgent_continous_vec_vis : Agent
{
    Rigidbody rigidBody;

    // Reference to the target transform that spawns multiple times in the arena.
    public Transform target;

    void Awake()
    {
        // The agent must sit under an ArenaManager, as ArenaManager.SpawnAgent arranges.
        target = GetComponentInParent<ArenaManager>().target;
    }

    // Called in the first frame.
    void Start()
    {
        //Get the rigidbody.
        rigidBody = GetComponent<Rigidbody>();
    }

    ///Add observations/input for the Multi-Agent.
    public override void CollectObservations(VectorSensor sensor)
    {
        // Agent position
        sensor.AddObservation(this.transform.localPosition);

        // Target position
        sensor.AddObservation(target.localPosition);

        //Velocity
        sensor.AddObservation(rigidBody.velocity.x);
        // Velocity y is left out, which keeps the observation size at 8.
        sensor.AddObservation(rigidBody.velocity.z);
    }

    ///Movement Actions.
    public override void OnActionReceived(ActionBuffers actions)
    {
        //Clear the direction vector before movement.
        Vector3 controlSignal = Vector3.zero;

        // Calculate the direction.
        controlSignal.x = actions.ContinuousActions[0];
        // Force per axis is the action times 10, so (0.5, -1) gives (5, 0, -10).
        controlSignal.z = actions.ContinuousActions[1];

        // Add force to the rigidbody
        rigidBody.AddForce(controlSignal * 10);

        //Check distance between the agent and the target.
        if (Vector3.Distance(this.transform.localPosition, target.localPosition) < 1f)
        {
            //If the agent reach the target, add a reward to the max reward of 1.
            SetReward(1.0f);
            // SetReward replaces rather than adds, so a successful episode ends at exactly 1.
            EndEpisode();
        }

        // If the agent falls, end episode.
        if (this.transform.localPosition.y < 0)
        {
            EndEpisode();
        }
    }

    ///Function to test the agents on heuristics.
    public override void Heuristic(in ActionBuffers actionsOut)
    {
        //Access the actionBuffers.
        //Inputs are normalized between -1 and 1, that is why we use continuous instead of discrete.
        ActionSegment<float> continuousActionsOut = actionsOut.ContinuousActions;

        continuousActionsOut[0] = Input.GetAxis("Horizontal");
        continuousActionsOut[1] = Input.GetAxis("Vertical");
    }

    ///Function to reset the episode.
    public override void OnEpisodeBegin()
    {
        // Stop moving the agent
        if (this.transform.localPosition.y < 0)
        {
            // Only a fallen agent is reset to the centre. A successful one starts the next episode
            // where it stopped.
            rigidBody.angularVelocity = Vector3.zero;
            rigidBody.velocity = Vector3.zero;
            this.transform.localPosition = new Vector3(0, 0.5f, 0);
        }

        // Make the target pop up in random position
        target.localPosition = new Vector3(UnityEngine.Random.Range(-4f, 4f), 0.5f, UnityEngine.Random.Range(-4f, 4f));
    }
}
