/*
 * Lets a player interact once with an NPC that can be collected. On a client it announces the
 * interaction and shows a speech bubble; on a server it relays the interaction to the chunk, then
 * despawns the NPC and drops its trinket item. Start caches the sibling Actor, which every other
 * member relies on.
 */
using Glade.Client;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Glade.Actors;
using Glade.Actors.Server;
using Glade.Items;
using Glade.Items.Server;

using Glade.UI;
using Glade.Map.Server;
using Neo.Networking;
using Glade.Server;
using NPC = Glade.Actors.Server.NPC;

namespace Glade.Actors
{
public class CollectableNPC : MonoBehaviour, IInteractable
{
    public GameObject visualEffectPrefab;
    private GameObject visualEffectInstance;

    public ItemAsset npcTrinket;

    private Actor npcActor;

    private void Start()
    {
        npcActor = GetComponent<Actor>();
    }

    public void Interact(Actor actor, bool packetInduced)
    {
        if (Glade.Client.NetworkManager.Instance != null)
        {
            if (visualEffectInstance == null)
            {
                // Only interactions started locally are sent to the server; packet-induced ones
                // already came from the network.
                if (!packetInduced)
                {
                    var interactDataPkg = new InteractData();
                    interactDataPkg.playerId = actor.id;
                    interactDataPkg.interactionType = InteractData.InteractionType.NPC;
                    interactDataPkg.NPCguid = npcActor.guid;
                    interactDataPkg.start = true;
                    Glade.Client.NetworkManager.Instance.Client.Socket.Send(NeoOpCode.Interact, interactDataPkg);
                }
            }

            IngameUIManager.Instance.ChatlogUI.SpeechBubble("I can live in your village some day!", npcActor);
        }

        if (Glade.Server.NetworkManager.Instance != null)
        {
            var InteractDataPkg = new InteractData();
            InteractDataPkg.playerId = actor.id;
            InteractDataPkg.interactionType = InteractData.InteractionType.NPC;
            InteractDataPkg.NPCguid = npcActor.guid;
            InteractDataPkg.start = true;

            // Only player actors trigger the broadcast, but the despawn below runs for any actor.
            if (actor is Server.Player player)
            {
                ((ChunkServer)actor.chunk).Broadcast(new
                    Message(NeoOpCode.Interact, InteractDataPkg),
                                                            actor as Server.Player);

            }
            StartCoroutine(Despawn());
        }
    }

    IEnumerator Despawn()
    {
        // npcActor must be a server NPC whose spawner has a tile. The item drop happens after one
        // second and the removal half a second later.
        Glade.Actors.Server.NPC npc = npcActor as Glade.Actors.Server.NPC;
        yield return new WaitForSeconds(1f);
        Debug.Log(npc.spawner.tile.chunk == null);
        (npc.spawner.tile.chunk as ChunkServer)?.SpawnItem(npcTrinket, 1, npcActor.Position);
        
        yield return new WaitForSeconds(.5f);
        
        npc.spawner.tile.Kill();
        // With Actor's SetHealth, a value of -1 reaches Kill after the change event.
        npc.SetHealth(-1);
        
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
        return npcActor.Position;
    }

    public bool Destroyed()
    {
        // UnityEngine.Object's Equals treats a destroyed object as equal to null, so this becomes
        // true once the component is destroyed.
        return this.Equals(null);
    }
}
}
