// Stand-in for the ML-Agents package, not its code: the agent, its observations and actions as
// src/ calls them, written from those calls. The Academy asks the connected peer for the actions.
using System.Collections.Generic;
using UnityEngine;

namespace Unity.MLAgents
{
    public class Agent : MonoBehaviour
    {
        internal bool decisionRequested;

        /// <summary>The Academy collects this agent's observations and acts at its next step.</summary>
        public void RequestDecision() => decisionRequested = true;

        public virtual void CollectObservations(Sensors.VectorSensor sensor)
        {
        }

        public virtual void OnActionReceived(Actuators.ActionBuffers actionBuffers)
        {
        }
    }
}

namespace Unity.MLAgents.Sensors
{
    public class VectorSensor
    {
        internal readonly List<int> observations = new List<int>();

        public void AddObservation(int observation) => observations.Add(observation);
    }
}

namespace Unity.MLAgents.Actuators
{
    public readonly struct ActionBuffers
    {
        internal ActionBuffers(int[] discreteActions)
        {
            DiscreteActions = discreteActions;
        }

        public IReadOnlyList<int> DiscreteActions { get; }
    }

    public readonly struct ActionSpec
    {
        private ActionSpec(int[] branchSizes)
        {
            BranchSizes = branchSizes;
        }

        /// <summary>One size per discrete action branch.</summary>
        public int[] BranchSizes { get; }

        public static ActionSpec MakeDiscrete(params int[] branchSizes) => new ActionSpec(branchSizes);
    }
}

namespace Unity.MLAgents.Policies
{
    public class BrainParameters
    {
        public int VectorObservationSize { get; set; }
        public Actuators.ActionSpec ActionSpec { get; set; }
    }

    public class BehaviorParameters : MonoBehaviour
    {
        public BrainParameters BrainParameters { get; set; } = new BrainParameters();
    }
}
