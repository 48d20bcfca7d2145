using UnityEngine;
using Unity.MLAgents;
using Unity.MLAgents.Sensors;
using Unity.MLAgents.Actuators;

/// <summary>
/// Observes 9 scaled floats and takes 2 discrete branches whose values 0, 1 and 2 mean no force,
/// positive force and negative force.
/// </summary>
public class RollerAgent_discrete : Agent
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
        float agent_x_Pos = Mathf.Clamp(transform.localPosition.x / 10, -1f, 1f);
        // Example: a local z of -3 gives -0.3, while 11 gives 1, so anything beyond 10 units reads
        // the same.
        float agent_y_Pos = Mathf.Clamp(transform.localPosition.y / 10, -1f, 1f);
        float agent_z_Pos = Mathf.Clamp(transform.localPosition.z / 10, -1f, 1f);
        // Add observations
        sensor.AddObservation(agent_x_Pos);
        sensor.AddObservation(agent_y_Pos);
        sensor.AddObservation(agent_z_Pos);

        // Target position
        float target_x_Pos = Mathf.Clamp(target.localPosition.x / 10, -1f, 1f);
        float target_y_Pos = Mathf.Clamp(target.localPosition.y / 10, -1f, 1f);
        float target_z_Pos = Mathf.Clamp(target.localPosition.z / 10, -1f, 1f);
        // Add observations
        sensor.AddObservation(target_x_Pos);
        sensor.AddObservation(target_y_Pos);
        sensor.AddObservation(target_z_Pos);

        //Velocity
        //Clamp the velocity between 10 and -10.
        float velocity_x = Mathf.Clamp(rigidBody.velocity.x / 10, -1f, 1f);
        float velocity_y = Mathf.Clamp(rigidBody.velocity.y / 10, -1f, 1f);
        float velocity_z = Mathf.Clamp(rigidBody.velocity.z / 10, -1f, 1f);
        // Add observations
        sensor.AddObservation(velocity_x);
        sensor.AddObservation(velocity_y);
        sensor.AddObservation(velocity_z);
    }

    ///Movement Actions.
    public override void OnActionReceived(ActionBuffers actions)
    {
        //Clear the direction vector before movement.
        Vector3 controlSignal = Vector3.zero;

        // Access to the discrete actions.
        ActionSegment<int> discreteActions = actions.DiscreteActions;

        // Calculate the direction.
        if (discreteActions[0] == 1)
        {
            // A branch value of 1 pushes +x and 2 pushes -x. Any other value gives no force.
            controlSignal.x = 1f;
        }
        else if (discreteActions[0] == 2)
        {
            controlSignal.x = -1f;
        }
        else
        {
            controlSignal.x = 0f;
        }

        // Calculate the direction.
        if (discreteActions[1] == 1)
        {
            // Same mapping as the x branch, applied to z.
            controlSignal.z = 1f;
        }
        else if (discreteActions[1] == 2)
        {
            controlSignal.z = -1f;
        }
        else
        {
            controlSignal.z = 0f;
        }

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
        //Inputs are normalized between -1 and 1, their sign picks the branch.
        ActionSegment<int> discreteActionsOut = actionsOut.DiscreteActions;

        // Only the sign of the axis is kept, so a light press of 0.3 still selects 1 and the full
        // force of 10.
        discreteActionsOut[0] = Input.GetAxis("Horizontal") > 0 ? 1 : Input.GetAxis("Horizontal") < 0 ? 2 : 0;
        discreteActionsOut[1] = Input.GetAxis("Vertical") > 0 ? 1 : Input.GetAxis("Vertical") < 0 ? 2 : 0;
    }

    ///Function to reset the episode.
    public override void OnEpisodeBegin()
    {
        // Stop moving the agent
        if (this.transform.localPosition.y < 0)
        {
            // Only a fallen agent is moved back to the centre. After success it keeps its place
            // and velocity.
            rigidBody.angularVelocity = Vector3.zero;
            rigidBody.velocity = Vector3.zero;
            this.transform.localPosition = new Vector3(0, 0.5f, 0);
        }

        // Make the target pop up in random position
        target.localPosition = new Vector3(UnityEngine.Random.Range(-4f, 4f), 0.5f, UnityEngine.Random.Range(-4f, 4f));
    }
}
