/*
 * Runs the server's side of the game world, keeping the live lists of players and NPCs that
 * incoming packet handlers search by guid or by short id. Awake must run first: it sets the static
 * Instance, creates both lists and starts the shared game clock and logging setup. Player lifetime
 * runs through GetPlayerSaveByPuid, which loads or creates the save file, then
 * SpawnPlayerFromPacket, which attaches that save and registers the player, and finally
 * DespawnPlayerFromPacket, which writes back the position before removing the player. The other
 * handlers find the target player and hand it the packet.
 */
using Glade.Actors.Server;
using Glade.Items;
using static Glade.Items.Inventory;
using Glade.Map.Server;
using Neo;
using Neo.Logging;
using Neo.Networking;
using Neo.Packets;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace Glade.Server
{
    public class GameManager : MonoBehaviour
    {
        /// <summary>
        /// Used only for brand-new saves, where it becomes both the spawn point and the first
        /// position.
        /// </summary>
        public static Vector2 PlayerSpawnPosition = new Vector2(25f, -14);

        public static string inventoryFileName = "inventory.dat";

        /// <summary>
        /// Set in Awake, so it is unset until this component has woken.
        /// </summary>
        public static GameManager Instance;
        public GameObject PlayerPrefab;
        public List<GameObject> ActorPrefabs;
        // Game seconds per real second: nothing else starts the server's clock.
        public float TimeScale = 60f;

        public List<Player> Players { get; private set; }
        public List<NPC> Npcs { get; set; }

        void Awake()
        {
            // Logging switches to headless mode when IsHeadless finds no graphics device.
            Neo.Logging.Logger.isHeadlessMode = IsHeadless();

            Application.targetFrameRate = 60;
            // The value is copied once here, so changing TimeScale after Awake does not reach the
            // clock.
            Map.TimeManager.TimeScale = TimeScale;

            Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
            Application.SetStackTraceLogType(LogType.Warning, StackTraceLogType.ScriptOnly);
            Application.SetStackTraceLogType(LogType.Error, StackTraceLogType.Full);

            Instance = this;
            Players = new List<Player>();
            Npcs = new List<NPC>();
        }

        /// <summary>
        /// The packet's prefabId indexes ActorPrefabs; an empty (null) slot falls back to
        /// PlayerPrefab. The player is added to Players only after setup, so the guid and id
        /// lookups find it from that point on.
        /// </summary>
        public Player SpawnPlayerFromPacket(PlayerSpawn packet, PlayerSave save)
        {
            var prefabToSpawn = ActorPrefabs[packet.prefabId];

            if (prefabToSpawn == null)
            {
                prefabToSpawn = PlayerPrefab;
            }

            // The packet gives only x and y; z is fixed at 1.
            var spawnPosition = new UnityEngine.Vector3(packet.x, packet.y, 1);
            var player = Instantiate(prefabToSpawn, spawnPosition, Quaternion.identity).GetComponent<Player>();

            player.playerSave = save;
            player.SetupFromPacket(packet);

            Players.Add(player);

            return player;
        }

        /// <summary>
        /// Its position is saved before the object is destroyed and dropped from Players, so a
        /// later GetPlayerSaveByPuid reloads where the player left.
        /// </summary>
        public bool DespawnPlayerFromPacket(PlayerDespawn packet)
        {
            var player = Players.Find(p => p.guid == packet.guid);

            if (player == null)
            {
                Debug.LogError("Failed to Despawn Player from Packet: Player is null");
                return false;
            }

            player.SavePosition();
            player.Destroy();
            Players.Remove(player);
            return true;
        }

        public PlayerSave GetPlayerSaveByPuid(string puid)
        {
            // When no file exists for this puid, a new save is made; CreatePlayerSave writes it to
            // disk before it is returned.
            var save = PlayerSave.LoadPlayerFromFile(puid, PlayerSave.PlayerSavePath);
            if (save == null)
            {
                save = CreatePlayerSave(puid);
            }
            return save;
        }

        private PlayerSave CreatePlayerSave(string puid)
        {
            PlayerSave ps = new PlayerSave
            {
                puid = puid
            };

            // Each setter saves on its own, so a new save file is written twice here, ending with
            // spawn point and position equal.
            ps.SetSpawnPoint(PlayerSpawnPosition);
            ps.SetPosition(ps.spawnPoint);

            return ps;
        }

        /// <summary>
        /// Parses a chat command. For example, "/item X 5" splits to ["/item","X","5"], the first
        /// character is dropped to give the command "item", and the arguments become ["X","5"]. The
        /// "dev" command may be used by anyone; all later commands need the Developer role.
        /// </summary>
        public void ChatCommandByPacket(ChatMessage packet)
        {
            Player player = GetPlayerByGuid(packet.guid);
            if (player == null)
            {
                Neo.Logging.Logger.Error($"ChatCommandByPacket: Could not find Player with guid {packet.guid}.");
                return;
            }

            string[] words = packet.Message.Split(' ');
            string command = words[0].Substring(1);
            words = words.Skip(1).ToArray();

            // One message object is reused for whichever reply is sent.
            ChatMessage message = new ChatMessage();

            if (command == "dev" && words.Length > 0)
            {
                // Only the host, a player on the server's own machine, may take the developer role.
                System.Net.IPAddress address = player.peer.IpAddress;
                // A "1" from any other address gets no reply and no role change.
                if (words[0] == "1" && (System.Net.IPAddress.IsLoopback(address) || address.ToString() == NetworkManager.Instance.Server.Socket.LanIp))
                {
                    if (player.PlayerRole != Player.Role.Developer)
                    {
                        message.Message = "Developer role granted.";
                    }
                    else
                    {
                        message.Message = "Developer role already granted.";
                    }
                    // The reply text is chosen from the role held before this assignment.
                    player.PlayerRole = Player.Role.Developer;
                    
                    Message chatMessageResponse = new Message(NeoOpCode.ChatMessage, message);
                    player.Send(chatMessageResponse);
                }

                // Revoking is not tied to an address, so any player can drop back to the Player
                // role.
                if (words[0] == "0")
                {
                    if (player.PlayerRole == Player.Role.Developer)
                    {
                        message.Message = "Developer role revoked.";
                    }
                    else
                    {
                        message.Message = "Player role already granted.";
                    }
                    player.PlayerRole = Player.Role.Player;

                    Message chatMessageResponse = new Message(NeoOpCode.ChatMessage, message);
                    player.Send(chatMessageResponse);
                }
            }

            // A player granted the role by this same message passes this check, but the command is
            // still "dev", so nothing below matches.
            if (player.PlayerRole != Player.Role.Developer)
            {
                // The following commands require developer rights
                return;
            }

            if (command == "item" && words.Length > 0)
            {
                // The type name must match an ItemType member exactly, since Enum.IsDefined is
                // case-sensitive here.
                if (Enum.IsDefined(typeof(ItemType), words[0]))
                {
                    ItemType type = (ItemType)Enum.Parse(typeof(ItemType), words[0], false);

                    ItemAsset asset = CatalogHolder.Instance.itemCatalog.GetAssetOfType(type);
                    if (asset == null)
                    {
                        message.Message = $"Item {words[0]} could not be found in catalog.";
                        Message chatMessageResponse = new Message(NeoOpCode.ChatMessage, message);
                        player.Send(chatMessageResponse);
                        return;
                    }

                    // Without a second word one item spawns; a second word must parse as an
                    // integer, or int.Parse throws.
                    int amount = words.Length == 1 ? 1 : int.Parse(words[1]);

                    ((ChunkServer)player.chunk).SpawnItem(asset, amount, new UnityEngine.Vector3(player.Position.x, player.Position.y));

                    message.Message = $"Spawning item {words[0]}.";
                    Message chatMessageResponse2 = new Message(NeoOpCode.ChatMessage, message);
                    player.Send(chatMessageResponse2);
                }
                else
                {
                    message.Message = $"Item {words[0]} could not be found.";
                    Message chatMessageResponse = new Message(NeoOpCode.ChatMessage, message);
                    player.Send(chatMessageResponse);
                }
            }
        }

        public Player GetPlayerByGuid(string guid)
        {
            return Players.Find(p => p.guid == guid);
        }

        public Player GetPlayerByGuid(System.Guid guid)
        {
            // Guid.ToString gives the lowercase hyphenated form, so it matches only player guids
            // stored in that form.
            return GetPlayerByGuid(guid.ToString());
        }

        public Player GetPlayerById(short id){
            return Players.Find(p => p.id == id);
        }

        /// <summary>
        /// Unlike DespawnPlayerFromPacket, this neither saves nor destroys the player; an unknown
        /// id leaves the list unchanged.
        /// </summary>
        public void RemovePlayerById(short id){
            var player = Players.Find(p => p.id == id);
            Players.Remove(player);
        }
        /// <summary>
        /// Returns null when the packet's guid matches no player.
        /// </summary>
        public Player UpdatePlayerFromPacket(PlayerUpdate packet)
        {
            var player = Players.Find(p => p.guid == packet.guid);
            if (player == null)
            {
                Neo.Logging.Logger.Error("GameManager:UpdatePlayerFromPacket - Player is null");
                return null;
            }

            player.UpdateFromPacket(packet);

            return player;
        }

        public void InteractWithActor(InteractData interactData)
        {
            // An NPC that is gone (despawned or killed) takes no interaction.
            NPC npc = Npcs.Find(n => n.guid == interactData.NPCguid);
            if (npc == null)
                return;
            // Every IInteractable component on the NPC receives the call. If playerId matches
            // nobody, the player passed on is null.
            IInteractable[] interactables = npc.gameObject.GetComponents<IInteractable>();
            NetPlayer player = GetPlayerById(interactData.playerId);
            Debug.Log("piping interaction.. ");
            foreach (IInteractable interactable in interactables)
            {
                Debug.Log("\t\t" + interactData.start);
                if (interactData.start)
                {
                    interactable.Interact(player, true);

                }
                else
                {
                    interactable.StopInteract(player, true);
                }
            }
        }

        public void UseItemFromPacket(ItemAction packet)
        {
            var item = CatalogHolder.Instance.itemCatalog.GetAssetOfId(packet.itemId);
            var actor = GetPlayerById(packet.ownerId);
            // The world position is placed at z 0.75, and the mouse position is passed separately
            // for the item's own server action.
            var pos = new Vector3(packet.x, packet.y, 0.75f);
            var mousePos = new Vector2(packet.mx, packet.my);

            item.OnActionServer(actor, mousePos, pos);
        }

        public void SetupPlayerInventoryFromPacket(InventoryData inventoryData){
            var player = GetPlayerById(inventoryData.actorId);
            if (player == null){
                Debug.LogError($"Player with id {inventoryData.actorId} does not exist. Ommiting Inventory Setup operation");
                return;
            }
            
            player.SetupInventory(inventoryData);
        }

        public void SetupPlayerArmorInventoryFromPacket(InventoryData inventoryData){
            var player = GetPlayerById(inventoryData.actorId);
            if (player == null){
                Debug.LogError($"Player with id {inventoryData.actorId} does not exist. Ommiting Armor Inventory Setup operation");
                return;
            }
            
            player.SetupArmorInventory(inventoryData);
        }

        public void ForwardInventoryUpdateToActor(InventoryUpdate inventoryUpdate, bool sendToPlayer = false)
        {
            // An update for an unknown actor id is dropped without a log.
            var player = GetPlayerById(inventoryUpdate.actorId);

            if (player != null){
                // Apply update.
                switch (inventoryUpdate.targetInventoryType)
                {
                    // Other inventory types are not applied, though the update may still be
                    // forwarded below.
                    case TargetInventoryType.Inventory:
                        player.inventory.ApplyInventoryUpdate(inventoryUpdate);
                        break;
                    case TargetInventoryType.Equipment:
                        player.equipmentInventory.ApplyInventoryUpdate(inventoryUpdate);
                        break;
                }

                // Forward to player
                if (sendToPlayer)
                {
                    // The same update goes back to the owner after being applied here.
                    var inventoryUpdateMessage = new Message(NeoOpCode.InventoryUpdate, inventoryUpdate);
                    player.Send(inventoryUpdateMessage);
                }
            }
        }

        public Inventory GetActorInventory(short id, TargetInventoryType targetInventoryType){
            var player = GetPlayerById(id);
            if (player == null){
                Debug.LogError($"Could not get inventory: Player with id {id} does not exist.");
                return null;
            }

            switch (targetInventoryType)
            {
                case TargetInventoryType.Inventory:
                    return player.inventory;
                case TargetInventoryType.Equipment:
                    return player.equipmentInventory;
            }
            // Reached for inventory types other than these two, which fall back to the main
            // inventory.
            return player.inventory;
        }

        static bool IsHeadless()
        {
            // The Null device type is what Unity reports when it runs without graphics, as a
            // dedicated server does.
            return SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null;
        }
    }
}
