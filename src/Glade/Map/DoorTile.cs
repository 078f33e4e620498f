/*
 * Door tile whose open or closed state belongs to the server, is saved in the tile's memoryA byte,
 * and is mirrored on clients. A click on a client only sends an Interact message. The client flips
 * its visuals when the server's broadcast comes back as a packet-induced call. The server flips
 * the state itself. It removes the door from the chunk's nav mesh while the door is open and adds
 * its collider back when it is closed. It then writes memoryA and notifies the chunk of the
 * change.
 */
using UnityEngine;

using Glade.Map;
using Neo.Networking;
using Neo.Logging;
using Glade;
using Glade.Client;
using Glade.Actors;
using Glade.Actors.Client;
using Glade.Actors.Server;
using Glade.Map.Server;
using Glade.Items;
using Glade.Server;

using Physics = UnityEngine.Physics2D;
using Player = Glade.Actors.Server.Player;

namespace Glade.Map
{
    public class DoorTile : TileResourceWorld, IInteractable
    {
        private bool open;
        /// <summary>
        /// Set only on the server, in SetTile; the server branch of Interact depends on it.
        /// </summary>
        private ChunkServer chunkServer;
        public GameObject OpenedGameObject;
        public GameObject ClosedGameObject;

        public override void SetTile(Tile tile)
        {
            base.SetTile(tile);


            if (Glade.Server.NetworkManager.Instance != null)
            {
                chunkServer = (ChunkServer)tile.chunk;
            }
            // memoryA 1 means open and any other value means closed, so a door restores its saved
            // state when it is set up.
            open = tile.tileData.memoryA == 1;
            SetOpen(open);
        }

        public void Interact(Actor actor, bool packetInduced)
        {
            // Client
            if (Glade.Client.NetworkManager.Instance != null)
            {
                // A local click does not toggle the visuals. The door changes on this client only
                // when the server's echo arrives with packetInduced true.
                if (!packetInduced)
                {
                    // Inform server, that this actor interacted with this tile
                    InteractData interactData = new InteractData
                    {
                        playerId = actor.id,
                        interactionType = InteractData.InteractionType.Door,
                        chunkx = (short)tile.chunk.x,
                        chunky = (short)tile.chunk.y,
                        x = (byte)tile.x,
                        y = (byte)tile.y,
                        z = (byte)tile.z,
                        start = true
                    };
                    Glade.Client.NetworkManager.Instance.Client.Socket.Send(NeoOpCode.Interact, interactData);
                }
                else
                {
                    SetOpen(!open);
                }

            }

            // Server
            if (Glade.Server.NetworkManager.Instance != null)
            {
                // Inform actor about interaction 
                if (actor is Player)
                {
                    ((Player)actor).currentInteractable = this;
                    // Broadcast to the chunk, so clients that receive it can run the
                    // packet-induced branch above and flip their visuals.
                    InteractData interactData = new InteractData
                    {
                        playerId = actor.id,
                        interactionType = InteractData.InteractionType.Door,
                        chunkx = (short)tile.chunk.x,
                        chunky = (short)tile.chunk.y,
                        x = (byte)tile.x,
                        y = (byte)tile.y,
                        z = (byte)tile.z,
                        start = true
                    };
                    Message message = new Message(NeoOpCode.Interact, interactData);
                    chunkServer.Broadcast(message);
                }
                // Toggles before the branch below, so open already holds the new state. Example: a
                // closed door (memoryA 0) becomes open, is removed from the nav mesh and stores
                // memoryA 1.
                SetOpen(!open);
                TileServer tileServer = (TileServer)tile;
                if (open)
                {
                    chunkServer.RemoveNavMeshTile(tileServer);
                    tile.tileData.memoryA = 1;
                }
                else
                {
                    chunkServer.AddNavMeshTile(tileServer, tileServer.GetNavCollider());
                    tile.tileData.memoryA = 0;
                }
                // Reports the changed tile to the chunk after memoryA has been written.
                chunkServer.OnTileChanged(tileServer);
            }        
        }

        private void SetOpen(bool p_open)
        {
            open = p_open;
            OpenedGameObject.SetActive(open);
            // Exactly one of the two child objects is active at any time.
            ClosedGameObject.SetActive(!open);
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
            return 3f;
        }

        public Vector2 GetPosition()
        {
            // Uses the tile's world position instead of the transform, unlike the other
            // interactable tiles here.
            return tile.worldPosition;
        }

        public bool Destroyed()
        {
            // Unity's implicit bool conversion gives false once the game object has been
            // destroyed.
            return !gameObject;
        }
    }
} // namespace Glade.Map
