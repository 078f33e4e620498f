/*
 * A slime enemy that, while it hates anyone, jumps every 1.25 seconds on top of normal NPC
 * behaviour and tells its chunk's clients of each jump.
 */
using UnityEngine;
using Neo.Packets;

namespace Glade.Actors.Server
{
    public class NPCSlime : NPC
    {
        float jumpInterval = 1.25f;
        float lastJump = 0f;

        protected override void Update()
        {
            base.Update();
            UpdateJump();
        }

        void UpdateJump()
        {
            if (HateList.Count == 0)
                return;

            lastJump += Time.deltaTime;

            if (lastJump < jumpInterval)
                return;

            // Subtracting keeps leftover time so jumps stay on a steady 1.25 s rhythm.
            lastJump -= jumpInterval;

            Jump();
            PlayerUpdate playerUpdate = new PlayerUpdate
            {
                updateType = PlayerUpdate.UpdateType.Jump,
                guid = guid
            };

            chunk.Broadcast(Neo.Networking.NeoOpCode.PlayerUpdate, playerUpdate);
        }
    }
}
