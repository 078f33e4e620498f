/*
 * Bed tile that players use to save a respawn point. On a client, Interact plays a sound and shows
 * a short-lived effect, and it tells the server unless the call came from a network packet. On the
 * server, Interact stores the player's spawn point. SetTile and OnDestroy add and remove the
 * server-only OnKill subscription as a pair. The effect instance also acts as a guard, so only one
 * effect plays at a time on a client.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Glade.Map;
using Neo.Networking;
using Neo.Logging;
using Glade;
using Glade.Audio;
using Glade.UI;
using Glade.Server;
using Glade.Client;
using Glade.Actors;
using Glade.Actors.Client;
using Glade.Actors.Server;
using Glade.Items;

using Physics = UnityEngine.Physics2D;
using Logger = Neo.Logging.Logger;
using Player = Glade.Actors.Server.Player;

namespace Glade.Map
{
    public class BedTile : TileResourceWorld, IInteractable
{
    public GameObject visualEffectPrefab;
    /// <summary>
    /// Holds the effect that is showing. It stays non-null for the 1.5 seconds of the effect, which
    /// blocks another client-side use until DeleteVisualFX clears it.
    /// </summary>
    private GameObject visualEffectInstance;
    
   public override void SetTile(Tile tile)
    {
        // Runs the base setup first, which assigns tile and hooks the death effect, so tile can be
        // used on the next lines.
        base.SetTile(tile);

        if (Glade.Server.NetworkManager.Instance != null)
        {
            tile.OnKill += ResetSpawnPoint;
        }
    }

    public void Interact(Actor actor, bool packetInduced)
    {
        // Client
        if (Glade.Client.NetworkManager.Instance != null)
        {
            // When one process runs both a client and a server NetworkManager, this return also
            // skips the server block below.
            if(tile.chunk.biome == Biome.Type.ForestDungeon)
                {
                    IngameUIManager.Instance.ChatlogUI.Log("Cannot sleep in Dungeon");
                    return;
                }
            
            if (visualEffectInstance == null)
            {
                // Packet-induced calls come from the server, so only uses started on this client
                // are reported to it.
                if (!packetInduced)
                {
                    // Inform server, that this actor interacted with this tile
                    InteractData interactData = new InteractData
                    {
                        playerId = actor.id,
                        interactionType = InteractData.InteractionType.Chest,
                        chunkx = (short)tile.chunk.x,
                        chunky = (short)tile.chunk.y,
                        x = (byte)tile.x,
                        y = (byte)tile.y,
                        z = (byte)tile.z,
                        start = true
                    };
                    Glade.Client.NetworkManager.Instance.Client.Socket.Send(NeoOpCode.Interact, interactData);
                }
                AudioManager.Instance.PlaySoundByName("use bed", actor.Position, 25, 1);
                visualEffectInstance = Instantiate(visualEffectPrefab, transform);
                // Places the effect at the tile centre, moved 0.1 units along negative z.
                visualEffectInstance.transform.localPosition = (Vector3)tile.GetCenter() + new Vector3(0, 0, -0.1f);   
                StartCoroutine(DeleteVisualFX());
                Logger.Info("Spawnpoint saved.");
            }
        }

        // Server
        if (Glade.Server.NetworkManager.Instance != null)
        {
            Logger.Info("Spawnpoint saved.");

            Player player = actor as Player;
            if (player != null)
            {
                Logger.Debug("Echo Inventory to newly interacting player");
                // Saves the player's current position as the spawn point, not the bed's position.
                player.SetSpawnPoint(player.Position);
            }
        }        
        
    }
    IEnumerator DeleteVisualFX()
    {
        // Waits 1.5 seconds, then destroys the effect and clears the field so the bed can be used
        // again on this client.
        yield return new WaitForSeconds(1.5f);
        Destroy(visualEffectInstance);
        visualEffectInstance = null;
        yield return null;
    }

    public void StopInteract(Actor actor, bool packetInduced)
    {
    }

    public bool NeedsStopInteract()
    {
        return false;
    }

    public global::InteractionType GetInteractionType()
    {
        return global::InteractionType.OneShot;
    }

    public float MinDistance()
    {
        // Reports 3 units, the same value as the door, chest and crafting station tiles.
        return 3f;
    }

    public Vector2 GetPosition()
    {
        return transform.position;
    }
    void OnDestroy()
    {
        if (Glade.Server.NetworkManager.Instance != null)
        {
            tile.OnKill -= ResetSpawnPoint;
        }
    }
    private void ResetSpawnPoint()
    {
        
    }

    public bool Destroyed()
    {
        // Relies on Unity's overridden Equals, which treats a destroyed object as equal to null.
        return this.Equals(null);
    }
}
} // namespace Glade.Map
