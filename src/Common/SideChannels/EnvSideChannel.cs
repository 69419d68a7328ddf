/*
 * Carries JSON text between Unity and the Python side. Outgoing strings are queued through
 * SendEnv. Each incoming string is parsed as one robot goal assignment and handed to the
 * simulation manager, whose reference must be set before messages arrive.
 */
using System;
using Common.Scripts;
using Common.SimulationManager;
using Newtonsoft.Json;
using Unity.MLAgents.SideChannels;
using DefaultNamespace;

namespace Common.SideChannels
{
    public class EnvSideChannel : SideChannel
    {
        private class GoalAssignment
        {
            /// <summary>
            /// Stays -1 when the JSON omits RobotID.
            /// </summary>
            public int RobotID = -1;
            public Node GoalNode;
        }
        public ISimulationManager simulationManager;
        
        public EnvSideChannel () {
            // The Python side must register a channel with the same GUID for messages to be routed
            // here.
            ChannelId = new Guid(Constants.ENV_SIDE_CHANNEL_ID);
        }

        protected override void OnMessageReceived(IncomingMessage msg)
        {
            var receivedString = msg.ReadString();
            var goalAssignment = JsonConvert.DeserializeObject<GoalAssignment>(receivedString);
            
            // unity not waiting for action, but for goal nodes assignment
            try
            {
                simulationManager.AlgorithmAssignsGoalNode(goalAssignment.RobotID, goalAssignment.GoalNode);
            }
            catch(Exception exception)
            {
                // A rejected assignment, such as one sent while goals are preset, ends the
                // simulation and shows the exception text.
                simulationManager.OnErrorDuringSimulation(exception.Message);
            }
        }

        public void SendEnv(string message) {
            // Convert the string to a type OutgoingMessage
            using var newMessage = new OutgoingMessage();
            newMessage.WriteString(message);
            
            // Send the OutgoingMessage
            QueueMessageToSend(newMessage);
        }
    }
}
