// Stand-in for the Rewired input plug-in (Rewired): players whose buttons and axes are set by tests and tries, read frame by frame; no device is read.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        public static readonly PlayerHelper players = new PlayerHelper();

        static ReInput()
        {
            EngineLoop.BeforeUpdate += players.Latch;
        }

        public sealed class PlayerHelper
        {
            private readonly Dictionary<int, Player> byId = new Dictionary<int, Player>();
            private readonly Player system = new Player(9999999);

            public Player GetPlayer(int playerId)
            {
                Player player;
                if (!byId.TryGetValue(playerId, out player))
                {
                    player = new Player(playerId);
                    byId[playerId] = player;
                }
                return player;
            }

            public Player GetSystemPlayer()
            {
                return system;
            }

            internal void Latch()
            {
                system.Latch();
                foreach (Player player in byId.Values)
                {
                    player.Latch();
                }
            }
        }
    }

    /// <summary>
    /// Buttons set with SetButton take effect at the start of the next frame's Update: GetButtonDown is true only in
    /// the first frame a button is held, GetButtonUp only in the first frame after it is released.
    /// </summary>
    public class Player
    {
        public readonly int id;
        private readonly HashSet<string> held = new HashSet<string>();
        private HashSet<string> current = new HashSet<string>();
        private HashSet<string> previous = new HashSet<string>();
        private readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public Player(int id)
        {
            this.id = id;
        }

        public void SetButton(string actionName, bool value)
        {
            if (value) held.Add(actionName); else held.Remove(actionName);
        }

        public void SetAxis(string actionName, float value)
        {
            axes[actionName] = value;
        }

        internal void Latch()
        {
            previous = current;
            current = new HashSet<string>(held);
        }

        public bool GetButton(string actionName)
        {
            return current.Contains(actionName);
        }

        public bool GetButtonDown(string actionName)
        {
            return current.Contains(actionName) && !previous.Contains(actionName);
        }

        public bool GetButtonUp(string actionName)
        {
            return !current.Contains(actionName) && previous.Contains(actionName);
        }

        public float GetAxis(string actionName)
        {
            float value;
            return axes.TryGetValue(actionName, out value) ? value : 0f;
        }
    }
}
