/*
 * Runs the game server's side of the network. Awake makes this the static Instance, reads the
 * server's SteamID, friend code and display name from the command line, and binds thirteen op
 * codes to handlers. Most handlers decode a packet, apply it to the shared GameManager or
 * MapManager, and, for world changes, relay the original message to the other peers. A client
 * first handshakes to get an id and a puid, then requests its player; this spawns the player
 * everywhere and holds it in Loading until the client reports it has finished. Inventory moves are
 * checked against server state, a mismatch triggers an inventory resync, and disconnects despawn
 * the player and can quit the application once no peers remain.
 */
using System;
using UnityEngine;
using UnityEngine.Analytics;
using Neo;
using Neo.Logging;
using Neo.Networking;
using Neo.Packets;
using Neo.Server;
using Glade.Map.Server;
using Glade.Actors.Server;
using Glade.Items;
using Logger = Neo.Logging.Logger;

namespace Glade.Server
{
    public class NetworkManager : ServerBehaviour
    {
        /// <summary>
        /// Set in Awake; the most recently awoken instance is the one other code reaches.
        /// </summary>
        public static NetworkManager Instance;
        /// <summary>
        /// When set, the application quits two seconds after the last peer with a player leaves
        /// (see OnDisconnect).
        /// </summary>
        public bool CloseAfterLastPeer;
        public bool IsServer = true;

        /// <summary>
        /// Counter behind ClaimActorId; it starts at 0, so the first id handed out is 1.
        /// </summary>
        private short ClientId;

        public string SteamId { get; private set; }
        public string FriendCode { get; private set; }
        public string DisplayName { get; private set; }
        /// <summary>
        /// Reading this property consumes an id: each get increments the counter first, giving 1,
        /// 2, 3 and so on. As a short it holds 32767 ids before an unchecked increment wraps to
        /// -32768.
        /// </summary>
        public short ClaimActorId { get { ClientId++; return ClientId; } }

        protected override void Awake()
        {
            Instance = this;
            base.Awake();

            // Missing arguments fall back to an empty SteamID, a freshly generated friend code and
            // a fixed server name; a given display name gets a fixed server suffix appended.
            SteamId = Neo.Neo.Args.IsProvided("-steamId") ? Neo.Neo.Args.SteamId : string.Empty;
            FriendCode = Neo.Neo.Args.IsProvided("-friendCode") ? Neo.Neo.Args.FriendCode : Helper.FriendCodeGenerator.Generate();
            DisplayName = Neo.Neo.Args.IsProvided("-displayName") ? Neo.Neo.Args.DisplayName + "'s Tinkertown Server" : "Tinkertown Server";

            Server.Socket.SetHandler(NeoOpCode.ClientHandshake, HandleClientHandshake);
            Server.Socket.SetHandler(NeoOpCode.RequestPlayer, HandleRequestPlayer);
            Server.Socket.SetHandler(NeoOpCode.PlayerUpdate, HandlePlayerUpdate);
            Server.Socket.SetHandler(NeoOpCode.TileDestroy, HandleTileDestroy);
            Server.Socket.SetHandler(NeoOpCode.ItemAction, HandleItemAction);
            Server.Socket.SetHandler(NeoOpCode.ItemDropped, HandleItemDropped);
            Server.Socket.SetHandler(NeoOpCode.PlayerInventorySync, HandlePlayerInventorySync);
            Server.Socket.SetHandler(NeoOpCode.Interaction, HandleInteraction);
            Server.Socket.SetHandler(NeoOpCode.InventoryUpdate, HandleInventoryUpdate);
            Server.Socket.SetHandler(NeoOpCode.PlayerLoadingFinished, HandleClientFinishedLoading);
            Server.Socket.SetHandler(NeoOpCode.ChatMessage, HandleChatMessage);
            Server.Socket.SetHandler(NeoOpCode.Heartbeat, HandleHeartbeat);
            Server.Socket.SetHandler(NeoOpCode.CraftItem, HandleCraftItem);

            Server.Socket.LanIp = HolePunch.GetLocalIPAddress();
            Logger.Net("LAN IP: " + Server.Socket.LanIp);
        }

        protected virtual void HandleClientHandshake(IMessage message)
        {
            var packet = message.AsPacket<ClientHandshake>();

            // Every handshake claims a new id, even when the client presents a known puid.
            var clientId = ClaimActorId;
            var puid = packet.puid;

            // A client without a puid gets a new GUID string, while one that sends a puid keeps
            // it; the puid comes back in the reply alongside the id.
            if (string.IsNullOrEmpty(puid))
            {
                puid = Guid.NewGuid().ToString();
                Logger.Info("Generated PUID " + puid);
            }
            else
            {
                Logger.Info("PUD: " + puid);
            }

            message.Respond(new ClientData { Code = ResponseCode.Success, Message = "Hello Client !!", ClientId = clientId, puid = puid });
        }

        protected virtual void HandleRequestPlayer(IMessage message)
        {
            var packet = message.AsPacket<ClientData>();
            // The peer's id, as a string, becomes the player's guid; the despawn on disconnect and
            // the finished-loading lookup use the same peer id.
            var guid = message.Peer.Id.ToString();

            // Saved health, position and spawn point are looked up by the puid the client got at
            // handshake. The display name travels in the packet's Message field.
            PlayerSave playerSave = GameManager.Instance.GetPlayerSaveByPuid(packet.puid);
            
            var spawnPacket = new PlayerSpawn { guid = guid, id = packet.ClientId, displayName = packet.Message, health = playerSave.health, x = playerSave.position.x, y = playerSave.position.y, spawnPointX = playerSave.spawnPoint.x, spawnPointY = playerSave.spawnPoint.y };
            var spawnMessage = new Message(NeoOpCode.SpawnPlayer, spawnPacket);
            
            // Send order to the requester: its own spawn first, then server data with the clock,
            // time scale and friend code, then one spawn and one equipment sync per existing
            // player.
            message.Peer.Send(spawnMessage);

            var serverData = new ServerData { name = "Tinkertown Server", time = Map.TimeManager.PassedSeconds, timeScale = Map.TimeManager.TimeScale, friendCode = FriendCode };

            var serverDataMessage = new Message(NeoOpCode.ServerData, serverData);
            
            message.Peer.Send(serverDataMessage);
            
            Broadcast(message.Peer, spawnMessage);
            // The loop runs before the new player is spawned on the server, so it goes over the
            // players present before this request.
            foreach (var pl in GameManager.Instance.Players)
            {
                var otherSpawnPacket = new PlayerSpawn(pl);
                var otherSpawnMessage = new Message(NeoOpCode.SpawnPlayer, otherSpawnPacket);
                message.Peer.Send(otherSpawnMessage);

                //equipmentsync
                var otherEquipmentMessage = new Message(NeoOpCode.PlayerInventorySync, new InventoryData(pl.equipmentInventory));
                message.Peer.Send(otherEquipmentMessage);
            }

            // The server-side spawn comes last. The player is bound to its peer, held in Loading
            // until HandleClientFinishedLoading calls FinishedLoading, and registered with the map
            // manager.
            var player = GameManager.Instance.SpawnPlayerFromPacket(spawnPacket, playerSave);
            player.SetPeer(message.Peer);
            player.AddState(Actors.Actor.State.Loading);
            MapManager.Instance.RegisterPlayer(player);
        }

        protected virtual void HandlePlayerUpdate(IMessage message)
        {
            var playerUpdatePacket = message.AsPacket<PlayerUpdate>();

            // An update for an unknown guid is logged and dropped, so nothing is relayed.
            Player player = GameManager.Instance.UpdatePlayerFromPacket(playerUpdatePacket);
            if (player == null)
            {
                Logger.Error("Player with guid " + playerUpdatePacket.guid + " not found.");
                return;
            }

            // Chunks are checked against the new position before the player is re-registered, and
            // only then is the original message relayed.
            MapManager.Instance.ValidatePlayerChunks(player);
            MapManager.Instance.RegisterPlayer(player);

            Broadcast(message.Peer, message);
        }

        protected virtual void HandleChatMessage(Neo.Networking.IMessage message)
        {
            var chatMessage = message.AsPacket<ChatMessage>();

            // A message starting with '/' is a command, e.g. "/help"; it goes to the GameManager
            // and is never broadcast. An empty message is not a command and is broadcast like any
            // other.
            if(!string.IsNullOrEmpty(chatMessage.Message) && chatMessage.Message[0] == '/')
            {
                // A command acts for the player who sent it, whatever guid the packet names.
                chatMessage.guid = message.Peer.Id.ToString();
                GameManager.Instance.ChatCommandByPacket(chatMessage);
                return;
            }

            // Chat uses the one-argument Broadcast, unlike the relays in the other handlers, which
            // also pass the sender's peer.
            Broadcast(message);
        }

        protected virtual void HandleTileDestroy(IMessage message)
        {
            var packet = message.AsPacket<TileDestroy>();

            // The tile at x, y, z is destroyed on the server's map before the message is relayed.
            MapManager.Instance.DestroyTileAt(packet.x, packet.y, packet.z);
            
            Broadcast(message.Peer, message);
        }

        protected virtual void HandleItemAction(IMessage message)
        {
            var packet = message.AsPacket<ItemAction>();

            GameManager.Instance.UseItemFromPacket(packet);

            Broadcast(message.Peer, message);
        }

        protected virtual void HandleItemDropped(Neo.Networking.IMessage message)
        {
            // A drop whose ActorId is -1 has no effect here, and this handler relays nothing to
            // other peers.
            var droppedItem = message.AsPacket<ItemData>();

            //CHECK IF DROPPED FROM PLAYER
            if (droppedItem.ActorId != -1)
            {
                var player = GameManager.Instance.GetPlayerById(droppedItem.ActorId);
                // Count of the dropped item's kind in the player's inventory, found by resolving
                // the packet's item id through the item catalog.
                var itemcount = player.inventory.GetItemCount(CatalogHolder.Instance.itemCatalog.GetAssetOfId(droppedItem.id));

                //IF PLAYER HAS AMOUNT PREDROPPED
                if (itemcount >= droppedItem.count)
                {
                    // The drop reaches the map only if the player holds at least as many as
                    // claimed: holding 5 and dropping 3 applies, while holding 3 and dropping 5 is
                    // ignored.
                    MapManager.Instance.UpdateItems(droppedItem);
                }
            }
        }

        protected virtual void HandleInteraction(IMessage message)
        {
            var interactData = message.AsPacket<InteractData>();
            Debug.Log(interactData.ToString());
            // Chests and doors go to the map manager as tile interactions and NPCs go to the game
            // manager; any other interaction type is ignored.
            if(interactData.interactionType == InteractData.InteractionType.Chest || interactData.interactionType==InteractData.InteractionType.Door)
            {
                MapManager.Instance.InteractWithTile(interactData);
            }
            else if (interactData.interactionType == InteractData.InteractionType.NPC)
            {
                GameManager.Instance.InteractWithActor(interactData);
            }
        }

        protected virtual void HandlePlayerInventorySync(IMessage message)
        {
            var packet = message.AsPacket<InventoryData>();
            // The packet is applied as is, with no check and no relay.
            GameManager.Instance.SetupPlayerInventoryFromPacket(packet);
        }
       
        protected virtual void HandleInventoryUpdate(IMessage message)
        {
            var packet = message.AsPacket<InventoryUpdate>();
            
            // Three shapes: a single tile inventory, a single actor inventory, or a move between
            // two inventories named by one of the four two-sided targets.
            if (packet.target == InventoryUpdate.Target.Tile)
            {
                // Tile updates are forwarded without the validation that actor updates get.
                MapManager.Instance.ForwardInventoryUpdateToInventoryTile(packet);
            }
            else if (packet.target == InventoryUpdate.Target.Actor)
            {
                // A rejected actor update stops here; the validator has already logged it and
                // requested a resync.
                if(tryValidateSimpleInventoryUpdate(packet))
                    GameManager.Instance.ForwardInventoryUpdateToActor(packet, true);
                else
                    return;

                //SEND SYNCS TO OTHER PLAYERS
                if (packet.targetInventoryType == Inventory.TargetInventoryType.Equipment)
                {
                    // Only equipment changes are relayed to other peers; other inventory types are
                    // not.
                    Debug.Log("broadcasting eqquipmentinventory change");
                    Broadcast(message.Peer, new Message(NeoOpCode.InventoryUpdate, packet));
                }
            }
            else if (packet.target == InventoryUpdate.Target.ActorToTile || packet.target == InventoryUpdate.Target.ActorToActor || packet.target == InventoryUpdate.Target.TileToActor || packet.target == InventoryUpdate.Target.TileToTile)
            {
                // The first inventory comes from the packet's unsuffixed fields and the second
                // from the _2 fields. An actor side uses actorId and targetInventoryType, and a
                // tile side uses chunk and tile coordinates. E.g. for ActorToTile, firstInventory
                // is the actor's and secondInventory is the tile's.
                Inventory firstInventory = null;
                Inventory secondInventory = null;
                switch (packet.target)
                {
                    case InventoryUpdate.Target.TileToTile:
                        {
                            firstInventory = MapManager.Instance.GetTileInventory(packet.chunkx, packet.chunky, packet.x, packet.y, packet.z);
                            secondInventory = MapManager.Instance.GetTileInventory(packet.chunkx_2, packet.chunky_2, packet.x_2, packet.y_2, packet.z_2);
                            break;
                        }
                    case InventoryUpdate.Target.ActorToTile:
                        {
                            firstInventory = GameManager.Instance.GetActorInventory(packet.actorId, packet.targetInventoryType);
                            secondInventory = MapManager.Instance.GetTileInventory(packet.chunkx_2, packet.chunky_2, packet.x_2, packet.y_2, packet.z_2);
                            break;
                        }
                    case InventoryUpdate.Target.TileToActor:
                        {
                            firstInventory = MapManager.Instance.GetTileInventory(packet.chunkx, packet.chunky, packet.x, packet.y, packet.z);
                            secondInventory = GameManager.Instance.GetActorInventory(packet.actorId_2, packet.targetInventoryType_2);
                            break;
                        }
                    case InventoryUpdate.Target.ActorToActor:
                        {
                            firstInventory = GameManager.Instance.GetActorInventory(packet.actorId, packet.targetInventoryType);
                            secondInventory = GameManager.Instance.GetActorInventory(packet.actorId_2, packet.targetInventoryType_2);
                            break;
                        }
                }

                // An unresolved side aborts the whole update with an InvalidOperationException
                // before any inventory is touched.
                if (firstInventory == null || secondInventory == null)
                {
                    if (firstInventory == null)
                    {
                        throw new InvalidOperationException("Invalid Inventory Update target, first inventory was null");
                    }
                    else //secondInventory==null
                    {
                        throw new InvalidOperationException("Invalid Inventory Update target, secondInventory was null.");
                    }
                }

                // Stays null when the split throws, which sends control to the early return below
                // once the desync handling is done.
                InventoryUpdate[] splitUpdates = null;
                try
                {
                    // The split turns the two-sided move into one update per inventory. An
                    // InvalidOperationException from it means the packet does not match server
                    // state.
                    splitUpdates = InventoryUpdate.SplitInventoryUpdate(packet, firstInventory, secondInventory);
                
                } catch (InvalidOperationException ex)
                {
                    Debug.LogError("INVENTORY DESYNC");
      
                    // On desync, a tile side ends the other side's actor interaction with that
                    // tile, and a side held by a Player gets a resync. The first side uses the
                    // packet's unsuffixed coordinates and the second its _2 coordinates.
                    if (firstInventory.tile!=null)
                    {
                        MapManager.Instance.map.GetChunkAt(packet.chunkx, packet.chunky).GetTileAt(packet.x, packet.y, packet.z).gameObject.GetComponent<Map.InventoryTile>().StopInteract(secondInventory.actor, false);
                    }else if (firstInventory.actor != null)
                    {
                        if (firstInventory.actor is Player)
                            RequestInventoryResync(firstInventory.actor as Player);
                    }


                    if (secondInventory.tile != null)
                    {
                        MapManager.Instance.map.GetChunkAt(packet.chunkx_2, packet.chunky_2).GetTileAt(packet.x_2, packet.y_2, packet.z_2).gameObject.GetComponent<Map.InventoryTile>().StopInteract(firstInventory.actor, false);

                    }else if (secondInventory.actor != null)
                    {
                        if (secondInventory.actor is Player)
                            RequestInventoryResync(secondInventory.actor as Player);

                    }
                    Analytics.CustomEvent("INVENTORY DESYNC DETECTED");
                }

                // Both halves must exist, otherwise nothing is applied.
                if (splitUpdates == null || splitUpdates[0] == null || splitUpdates[1] == null)
                {
                    return;
                }

                // Each half is applied like a single update: tiles are forwarded, and actors are
                // forwarded with equipment changes relayed. Unlike the single-actor path, the
                // halves are not passed through tryValidateSimpleInventoryUpdate.
                foreach (var splitUpdate in splitUpdates)
                {
                    if (splitUpdate.target == InventoryUpdate.Target.Tile)
                    {
                        MapManager.Instance.ForwardInventoryUpdateToInventoryTile(splitUpdate);
                    }
                    else if (splitUpdate.target == InventoryUpdate.Target.Actor)
                    {
                        GameManager.Instance.ForwardInventoryUpdateToActor(splitUpdate, true);

                        if (splitUpdate.targetInventoryType == Inventory.TargetInventoryType.Equipment)
                        {
                            Debug.Log("broadcasting eqquipmentinventory change");
                            Broadcast(message.Peer, new Message(NeoOpCode.InventoryUpdate, splitUpdate));
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Returns false only when an actor update fails its inventory's validation. Any other
        /// update returns true, including one whose actorId matches no player.
        /// </summary>
        private bool tryValidateSimpleInventoryUpdate(InventoryUpdate inventoryUpdate)
        {
            if (inventoryUpdate.target == InventoryUpdate.Target.Actor)
            {
                var actor = GameManager.Instance.GetPlayerById(inventoryUpdate.actorId);

                if (actor != null)
                {
                    try
                    {
                        // The Inventory type rejects by throwing. The Equipment type also rejects
                        // by returning null, which is turned into the same exception. Other
                        // inventory types are not checked.
                        switch (inventoryUpdate.targetInventoryType)
                        {
                            case Inventory.TargetInventoryType.Inventory:
                                actor.inventory.ValidateInventoryUpdate(inventoryUpdate);
                                break;
                            case Inventory.TargetInventoryType.Equipment:
                                if (actor.equipmentInventory.ValidateInventoryUpdate(inventoryUpdate) == null)
                                    throw new InvalidOperationException("Invalid Inventory Update");
                                break;
                            default: break;
                        }

                    }catch(InvalidOperationException ex)
                    {
                        // On rejection the desync is logged and recorded as an analytics event,
                        // and the player's inventories are resynced before false is returned.
                        Debug.LogError("INVENTORY DESYNC");
                        Analytics.CustomEvent("INVENTORY DESYNC DETECTED");
                        RequestInventoryResync(actor as Player);
                        return false;
                    }
                }

                
            }else if(inventoryUpdate.target == InventoryUpdate.Target.Tile)
            {
                var tileInventory = MapManager.Instance.GetTileInventory(inventoryUpdate.chunkx, inventoryUpdate.chunky, inventoryUpdate.x, inventoryUpdate.y, inventoryUpdate.z);
            }

             return true;
        }

        public void HandleClientFinishedLoading(IMessage message)
        {
            // The player is found by the sender's peer id, the same value used as the guid in
            // HandleRequestPlayer.
            var player = GameManager.Instance.GetPlayerByGuid(message.Peer.Id);
            if (player == null)
            {
                Logger.Error("Received FinishedLoading from Player " + message.Peer.Id + " but Player could not be found.");
                return;
            }
            player.FinishedLoading();
        }

        protected void HandleHeartbeat(IMessage message)
        {

        }

        protected void HandleCraftItem(IMessage message)
        {
            var packet = message.AsPacket<CraftItemPacket>();

            // Unknown actor ids are ignored. The recipe is resolved from the recipe catalog by id,
            // and the count is passed on.
            var player = GameManager.Instance.GetPlayerById(packet.ActorId);

            if(player != null)
            {
                player.CraftItem(CatalogHolder.Instance.recipeCatalog.GetAssetOfId(packet.RecipeId), packet.Count);
            }
        }

        protected override void OnDisconnect(IPeer peer)
        {
            Debug.LogWarning("ON DISCONNECT");

            // The despawn is keyed by the peer id, matching the guid given at spawn.
            var playerDespawnPacket = new PlayerDespawn {guid = peer.Id.ToString()};

            // A peer with no player, e.g. one that disconnected before requesting its player,
            // triggers no broadcast, and this path skips the last-peer check.
            if (!GameManager.Instance.DespawnPlayerFromPacket(playerDespawnPacket))
            {
                Debug.LogWarning("No player to remove.");
                base.OnDisconnect(peer);
                return;
            }

            // Other peers are told to despawn the player before the base handler runs.
            var playerDespawnMessage = new Message(NeoOpCode.DespawnPlayer, playerDespawnPacket);
            Broadcast(peer, playerDespawnMessage);
            base.OnDisconnect(peer);
            Debug.LogWarning("ON DISCONNECT DONE");

            // Peers.Count is read after base.OnDisconnect has run. Invoke looks up CloseGameServer
            // by name and calls it 2 seconds later, so renaming that method breaks the shutdown.
            if (CloseAfterLastPeer && Peers.Count == 0)
            {
                Debug.LogWarning("ON DISCONNECT LAST PEER");
                Invoke("CloseGameServer", 2);
            }
        }

        /// <summary>
        /// Calls ResyncInventories on the server-side player, then sends its client a
        /// RequestInventorySync message with an empty payload.
        /// </summary>
        protected void RequestInventoryResync(Player player)
        {
            Debug.LogWarning("Inventorys out of sync, requesting resync for player " + player.name +" with id " + player.id);
            player.ResyncInventories();
            var resyncInventoryMessage = new Message((short)NeoOpCode.RequestInventorySync, new byte[] { });
            player.Send(resyncInventoryMessage);
        }

        /// <summary>
        /// Reached only by name, through Invoke in OnDisconnect.
        /// </summary>
        private void CloseGameServer()
        {
            Application.Quit();
        }
    }
}
