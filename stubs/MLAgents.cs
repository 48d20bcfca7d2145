// Stand-in for Unity ML-Agents (com.unity.ml-agents 2.x), which no registry serves: the Academy that steps
// the agents each frame, the episode loop with its rewards, actions from the heuristic, and the environment
// parameters that the trainer's part hands in. Only the members that the scripts, the example and the tests use.
using System.Collections.Generic;
using UnityEngine;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Policies;
using Unity.MLAgents.Sensors;

namespace Unity.MLAgents
{
    public class Academy
    {
        static Academy s_Instance;

        /// Created on first use, with a hidden object of its own that steps it.
        public static Academy Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new Academy();
                    new GameObject("Academy").AddComponent<AcademyStepper>();
                }
                return s_Instance;
            }
        }

        public EnvironmentParameters EnvironmentParameters { get; } = new EnvironmentParameters();

        internal static void Clear()
        {
            s_Instance = null;
        }

        // Every active agent that has started takes a decision.
        internal void EnvironmentStep()
        {
            foreach (Agent agent in Scene.Active<Agent>())
            {
                if (agent.started)
                {
                    // Here every started agent decides on each step. In ML-Agents an agent decides
                    // only when a decision is requested, for example by a DecisionRequester.
                    agent.Decide();
                }
            }
        }
    }

    class AcademyStepper : MonoBehaviour
    {
        void FixedUpdate()
        {
            Academy.Instance.EnvironmentStep();
        }
    }

    public class EnvironmentParameters
    {
        readonly Dictionary<string, float> m_Parameters = new Dictionary<string, float>();

        public float GetWithDefault(string key, float defaultValue)
        {
            return m_Parameters.TryGetValue(key, out float value) ? value : defaultValue;
        }

        /// The trainer's part: a parameter as its config sets it.
        public void Set(string key, float value)
        {
            m_Parameters[key] = value;
        }
    }

    public abstract class Agent : MonoBehaviour
    {
        readonly List<float> m_EpisodeRewards = new List<float>();
        List<float> m_Observations = new List<float>();
        float m_Reward;
        float m_CumulativeReward;
        bool m_EpisodeBegun;

        public int CompletedEpisodes => m_EpisodeRewards.Count;

        /// The cumulative reward that each ended episode ended with, as the trainer receives it.
        public IReadOnlyList<float> EpisodeRewards => m_EpisodeRewards;

        public IReadOnlyList<float> GetObservations()
        {
            return m_Observations;
        }

        public virtual void CollectObservations(VectorSensor sensor)
        {
        }

        public virtual void OnActionReceived(ActionBuffers actions)
        {
        }

        public virtual void Heuristic(in ActionBuffers actionsOut)
        {
        }

        public virtual void OnEpisodeBegin()
        {
        }

        /// Sets the reward of this step within the cumulative reward.
        public void SetReward(float reward)
        {
            m_CumulativeReward += reward - m_Reward;
            m_Reward = reward;
        }

        /// Counts the episode with its cumulative reward and begins the next one.
        public void EndEpisode()
        {
            m_EpisodeRewards.Add(m_CumulativeReward);
            m_CumulativeReward = 0;
            m_Reward = 0;
            OnEpisodeBegin();
        }

        // One decision: observations, actions from the heuristic, then the actions received.
        internal void Decide()
        {
            if (!m_EpisodeBegun)
            {
                m_EpisodeBegun = true;
                OnEpisodeBegin();
            }
            m_Reward = 0;
            VectorSensor sensor = new VectorSensor();
            CollectObservations(sensor);
            m_Observations = sensor.observations;
            ActionSpec spec = GetComponent<BehaviorParameters>().ActionSpec;
            ActionBuffers actions = new ActionBuffers(new float[spec.NumContinuousActions], new int[spec.BranchSizes.Length]);
            // Here the actions always come from Heuristic. In ML-Agents they come from the trainer
            // or a model when either is in use.
            Heuristic(in actions);
            OnActionReceived(actions);
        }
    }
}

namespace Unity.MLAgents.Sensors
{
    public class VectorSensor
    {
        internal readonly List<float> observations = new List<float>();

        public void AddObservation(float observation)
        {
            observations.Add(observation);
        }

        public void AddObservation(Vector3 observation)
        {
            observations.AddRange(new[] { observation.x, observation.y, observation.z });
        }
    }
}

namespace Unity.MLAgents.Actuators
{
    public struct ActionSpec
    {
        public int NumContinuousActions;
        public int[] BranchSizes;

        public ActionSpec(int numContinuousActions, int[] discreteBranchSizes = null)
        {
            NumContinuousActions = numContinuousActions;
            BranchSizes = discreteBranchSizes ?? new int[0];
        }
    }

    /// Throws IndexOutOfRangeException past its length.
    public struct ActionSegment<T> where T : struct
    {
        readonly T[] m_Array;

        public ActionSegment(T[] array)
        {
            m_Array = array;
        }

        public T this[int index]
        {
            get => m_Array[index];
            set => m_Array[index] = value;
        }
    }

    public struct ActionBuffers
    {
        public ActionBuffers(float[] continuousActions, int[] discreteActions)
        {
            ContinuousActions = new ActionSegment<float>(continuousActions);
            DiscreteActions = new ActionSegment<int>(discreteActions);
        }

        public ActionSegment<float> ContinuousActions { get; }

        public ActionSegment<int> DiscreteActions { get; }
    }
}

namespace Unity.MLAgents.Policies
{
    /// On the agent prefab: its actions, as the prefab sets them.
    public class BehaviorParameters : MonoBehaviour
    {
        public ActionSpec ActionSpec;
    }
}
