// Stand-in for the ML-Agents package, not its code: the Academy and the side channels as src/
// calls them, written from those calls. The Python side is replaced by a peer that the host
// connects; there is no network.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using Unity.MLAgents.SideChannels;
using UnityEngine;

namespace Unity.MLAgents
{
    /// <summary>The algorithm's side (Python's replacement), implemented by the host.</summary>
    public interface IPeer
    {
        /// <summary>A message that the program queued on one of its side channels.</summary>
        void OnMessage(Guid channelId, IncomingMessage message);

        /// <summary>The messages the peer sends to the program's side channels now.</summary>
        IEnumerable<(Guid channelId, OutgoingMessage message)> TakeMessages();

        /// <summary>The discrete actions for an agent that has made these observations.</summary>
        int[] Decide(IReadOnlyList<int> observations);
    }

    public class Academy
    {
        private static Academy instance;
        private IPeer peer;

        private Academy()
        {
            SceneLoop.FixedStepStarting += Step;
        }

        public static Academy Instance => instance ??= new Academy();

        public bool IsCommunicatorOn => peer != null;

        /// <summary>Connects the algorithm's side; the host calls it.</summary>
        public void Connect(IPeer newPeer) => peer = newPeer;

        /// <summary>
        /// Once per fixed step: hands the peer what the program queued, delivers the peer's
        /// messages, then acts for every agent in the scene that requested a decision.
        /// </summary>
        private void Step()
        {
            if (peer == null)
            {
                return;
            }
            foreach (var channel in SideChannelManager.channels.Values)
            {
                foreach (var message in channel.TakeQueued())
                {
                    peer.OnMessage(channel.ChannelId, new IncomingMessage(message));
                }
            }
            foreach (var (channelId, message) in peer.TakeMessages())
            {
                using (message)
                {
                    SideChannelManager.channels[channelId].Receive(new IncomingMessage(message.strings));
                }
            }
            foreach (var agent in SceneLoop.ActiveBehaviours().OfType<Agent>().Where(a => a.decisionRequested))
            {
                agent.decisionRequested = false;
                var sensor = new VectorSensor();
                agent.CollectObservations(sensor);
                agent.OnActionReceived(new ActionBuffers(peer.Decide(sensor.observations)));
            }
        }
    }
}

namespace Unity.MLAgents.SideChannels
{
    public abstract class SideChannel
    {
        private readonly List<List<string>> queued = new List<List<string>>();

        public Guid ChannelId { get; protected set; }

        protected abstract void OnMessageReceived(IncomingMessage msg);

        /// <summary>Keeps a copy of the message until the Academy sends it.</summary>
        protected void QueueMessageToSend(OutgoingMessage msg) => queued.Add(msg.strings.ToList());

        internal void Receive(IncomingMessage msg) => OnMessageReceived(msg);

        internal List<List<string>> TakeQueued()
        {
            var messages = queued.ToList();
            queued.Clear();
            return messages;
        }
    }

    public static class SideChannelManager
    {
        internal static readonly Dictionary<Guid, SideChannel> channels = new Dictionary<Guid, SideChannel>();

        /// <summary>A channel registered later under the same ID takes the place of the earlier one.</summary>
        public static void RegisterSideChannel(SideChannel sideChannel) => channels[sideChannel.ChannelId] = sideChannel;
    }

    public class OutgoingMessage : IDisposable
    {
        internal readonly List<string> strings = new List<string>();

        public void WriteString(string str) => strings.Add(str);

        public void Dispose() => strings.Clear();
    }

    public class IncomingMessage
    {
        private readonly Queue<string> strings;

        internal IncomingMessage(IEnumerable<string> strings)
        {
            this.strings = new Queue<string>(strings);
        }

        /// <summary>The next string of the message, in the order it was written.</summary>
        public string ReadString() => strings.Dequeue();
    }
}
