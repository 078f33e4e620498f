/*
 * Handlers are looked up only when a queued closure runs inside Dispatch, not when Receive is
 * called. So a handler set after a message arrives but before Dispatch still gets that message,
 * and the plain Dictionary of handlers is read only on the thread that calls Dispatch.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Logger = Neo.Logging.Logger;

namespace Neo.Networking
{
    /// <summary>
    /// What server and client sockets share: handlers by opcode (SetHandler replaces), and a queue
    /// that network threads fill and Dispatch empties on the main thread.
    /// </summary>
    public abstract class NeoSocket
    {
        /// <summary>
        /// Keyed by the raw short value, so NeoOpCode names that share a number share one slot, and
        /// setting either replaces the other.
        /// </summary>
        private readonly Dictionary<short, Action<IMessage>> handlers = new Dictionary<short, Action<IMessage>>();
        /// <summary>
        /// Concurrent because Receive enqueues from network threads while Dispatch dequeues on
        /// another thread.
        /// </summary>
        protected readonly ConcurrentQueue<Action> events = new ConcurrentQueue<Action>();

        public string LanIp { get; set; }

        public void SetHandler(NeoOpCode opCode, Action<IMessage> handler)
        {
            handlers[(short)opCode] = handler;
        }

        public void Dispatch()
        {
            Action next;
            // Drains until empty, including actions added during the drain; an exception from one
            // action is logged and the loop moves on to the next.
            while (events.TryDequeue(out next))
            {
                try
                {
                    next();
                }
                catch (Exception e)
                {
                    Logger.Error(e.ToString());
                }
            }
        }

        protected void Receive(IPeer peer, short opCode, byte[] payload)
        {
            events.Enqueue(() =>
            {
                Action<IMessage> handler;
                // With no handler for the opcode, the payload is dropped after a debug log line.
                if (handlers.TryGetValue(opCode, out handler))
                    handler(new Message(opCode, payload) { Peer = peer });
                else
                    Logger.Debug("No handler for opcode " + opCode);
            });
        }
    }
}
