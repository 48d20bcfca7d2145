using UnityEngine;
using Unity.MLAgents;

public class AcademyManager : MonoBehaviour
{
    //Gets the environment parameters
    EnvironmentParameters m_ResetParams;

    // Reference to the Agent that the Academy use to spawn in the arenas.
    [HideInInspector]
    public GameObject SelectedAgent;

    // Array with all the agents initialized as GameObjects.
    public GameObject[] Agents;

    // How many arenas you want to spawn for each agent.
    public int[] AgentsCount;

    // MULTIPLES arena objects, because we are not going to spawn them,
    // Jsut activate the number of arenas that we want.
    public GameObject[] Arenas;

    ///Index of the agent that the academy will use to spawn.
    public int agentIndex;
    bool activateGUI;

    // Called in the first frame.
    void Start()
    {
        m_ResetParams = Academy.Instance.EnvironmentParameters;

        // The float parameter is truncated to an index, so 1.0 selects Agents[1]. When no value is
        // sent, the default of 0 picks the first agent.
        agentIndex = (int)m_ResetParams.GetWithDefault("agent_type", 0f);
        activateGUI = true;

        // agentIndex must be valid for both Agents and AgentsCount. SelectedAgent is set before
        // any arena is activated, so arena Start calls already see it.
        SelectedAgent = Agents[agentIndex];
        ActivateAllArenas();
    }

    void ActivateAllArenas()
    {
        // AgentsCount[agentIndex] must not exceed Arenas.Length. Arenas past that count are left
        // as they are.
        for (int j = 0; j < AgentsCount[agentIndex]; j++)
        {
            Arenas[j].SetActive(true);
        }
    }

    void OnGUI()
    {
        if (activateGUI)
        {
            GUI.Label(new Rect(10, 10, 80, 80), agentIndex.ToString());
        }
    }

}
