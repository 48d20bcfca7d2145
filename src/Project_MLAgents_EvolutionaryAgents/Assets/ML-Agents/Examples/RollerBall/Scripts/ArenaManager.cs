using UnityEngine;

public class ArenaManager : MonoBehaviour
{
    // Reference to the academy script in the scene.
    public AcademyManager AM;

    // Multiple arenas
    // Each arena has the same target that is referenced here.
    public Transform target;

    ///We save the Agent spawn point.
    private Vector3 spawnPoint;

    // Called in the first frame.
    void Start()
    {
        //Save the arena position.
        spawnPoint = this.transform.position;

        //Call the function that spawnds the selected agent.
        SpawnAgent();
    }

    ///We spawn the selected agent at the begginning.
    void SpawnAgent()
    {
        //Spawn the agent set in the featured parameters in the Academy, in the arena spawn point.
        Instantiate(AM.SelectedAgent, spawnPoint, Quaternion.identity, gameObject.transform);
    }
}
