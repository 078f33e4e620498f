/*
 * An NPC that hands out items when a player interacts with it. It runs on both client and server
 * and picks its branch by which NetworkManager instance exists. The client branch sends an
 * Interact message unless the call came from a packet, and shows a speech bubble. The server
 * branch starts DropBones and broadcasts the interaction to the actor's chunk.
 */
using Neo.Networking;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Glade.Items;
using Glade.Actors;
using Glade.Actors.Server;

using Glade.UI;
using Glade.Client;
using Glade.Map.Server;
using Glade.Server;

public class VillagerSkeleton : MonoBehaviour, IInteractable
{
    private Actor actor;
    public ItemAsset gift;

    /// <summary>
    /// True only while DropBones runs, and only the server branch starts DropBones; while it is
    /// true, both branches do nothing.
    /// </summary>
    bool isBusy = false;

    private void Start() {
        actor = GetComponent<Actor>();
    }

    public void Interact(Actor actor, bool packetInduced)
    {
        if (Glade.Client.NetworkManager.Instance != null && !isBusy)
        {
            if (Glade.Client.NetworkManager.Instance != null && !packetInduced)
            {
                InteractData msg = new InteractData();
                msg.playerId = actor.id;
                msg.interactionType = InteractData.InteractionType.NPC;
                msg.NPCguid = this.actor.guid;
                msg.start = true;
                Glade.Client.NetworkManager.Instance.Client.Socket.Send(NeoOpCode.Interact, msg);
            }
            IngameUIManager.Instance.ChatlogUI.SpeechBubble("Want ma' bones?", this.actor);
        }

        // Server side: only server Player actors start the drop, and not while one is in progress.
        // The broadcast passes the player so it can be treated separately from the other recipients.
        if (Glade.Server.NetworkManager.Instance != null && actor is Glade.Actors.Server.Player && !isBusy)
        {
            StartCoroutine(DropBones());

            InteractData msg = new InteractData();
            msg.playerId = actor.id;
            msg.interactionType = InteractData.InteractionType.NPC;
            msg.NPCguid = this.actor.guid;
            msg.start = true;
            ((ChunkServer)actor.chunk).Broadcast(new Message(NeoOpCode.Interact, msg), actor as Glade.Actors.Server.Player);
        }
    }

    /// <summary>
    /// Timing: a 1.4 s wait, then five single gift items at 0.5 s spacing, so items spawn at 1.4,
    /// 1.9, 2.4, 2.9 and 3.4 s, and isBusy clears at 3.9 s.
    /// </summary>
    IEnumerator DropBones()
    {
        isBusy = true;
        NPC npc = actor as NPC;
        yield return new WaitForSeconds(1.4f);
        for (int i = 0; i < 5; i++)
        {
            (npc.spawner.tile.chunk as ChunkServer)?.SpawnItem(gift, 1, actor.Position);
            yield return new WaitForSeconds(0.5f);
        }
        isBusy = false;
        yield return null;
    }

    public void StopInteract(Actor actor, bool packetInduced)
    {

    }

    public bool NeedsStopInteract()
    {
        return false;
    }

    public InteractionType GetInteractionType()
    {
        return InteractionType.OneShot;
    }

    public float MinDistance()
    {
        return 2;
    }

    public Vector2 GetPosition()
    {
        return actor.Position;
    }

    /// <summary>
    /// Unity's Object.Equals reports a destroyed component as equal to null, so this returns true
    /// after destruction.
    /// </summary>
    public bool Destroyed()
    {
        return Equals(null);
    }
}
