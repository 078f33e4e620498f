/*
 * Runs the game client's network side as a single scene object: Awake registers one handler per
 * incoming opcode on the client socket, and each handler parses the message into its packet type
 * and passes it to GameManager, MapManager or the in-game UI. On connect it sends a handshake
 * carrying the stored puid. A successful handshake reply sets the static ClientId and puid, saves
 * the puid to PlayerPrefs and starts a new game. Later calls such as RequestPlayer read those
 * statics, so they are only meaningful after that reply. Disconnect runs DisconnectEvents
 * subscribers first and then tells GameManager.
 */
using System;
using UnityEngine;
using Neo.Networking;
using Neo.Packets;
using Neo.Client;
using Glade.UI;
using Glade.Map.Client;
using Glade.Map;
using Glade.Actors;
using Glade.Actors.Client;

namespace Glade.Client
{
public class NetworkManager : ClientBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake; later instances destroy themselves, so Instance
    /// keeps pointing at that first one.
    /// </summary>
    private static NetworkManager instance;
    public static NetworkManager Instance { get {return instance;}}
    /// <summary>
    /// Stays -1 until a handshake reply with Success arrives, so code that reads it earlier gets
    /// -1.
    /// </summary>
    public static short ClientId = -1;
    public static string puid = string.Empty;
    /// <summary>
    /// Before the handshake succeeds this is true only for id -1, because ClientId still holds its
    /// initial value.
    /// </summary>
    public static bool IsLocal(short id) { return ClientId == id; }
    public bool IsServer = false;

    /// <summary>
    /// Invoked with a null check in OnDisconnect, so having no subscribers is fine, and subscribers
    /// run before GameManager.Disconnect.
    /// </summary>
    public Action DisconnectEvents;

    protected override void Awake()
    {
        // small singleton for networking
        if(instance != null && instance != this)
        {
            // The return keeps a duplicate from reaching base.Awake and registering a second set
            // of handlers on the socket.
            Destroy(gameObject);
            return;
        }
        else instance = this;
		base.Awake();

        // set handlers
        Client.Socket.SetHandler((NeoOpCode)NeoOpCodeExt.Handshake, HandleHandshake);
        Client.Socket.SetHandler((NeoOpCode)NeoOpCodeExt.PlayerSpawn, HandlePlayerSpawn);
        Client.Socket.SetHandler((NeoOpCode)NeoOpCodeExt.PlayerDespawn, HandlePlayerDespawn);
        Client.Socket.SetHandler((NeoOpCode)NeoOpCodeExt.PlayerUpdate, HandlePlayerUpdate);
        Client.Socket.SetHandler((NeoOpCode)NeoOpCodeExt.NpcSpawn, HandleNpcSpawn);
        Client.Socket.SetHandler((NeoOpCode)NeoOpCodeExt.NpcDespawn, HandleNpcDespawn);
        Client.Socket.SetHandler((NeoOpCode)NeoOpCodeExt.NpcUpdate, HandleNpcUpdate);
        Client.Socket.SetHandler((NeoOpCode)NeoOpCodeExt.NpcAggro, HandleNpcAggro);

        Client.Socket.SetHandler((NeoOpCode)NeoOpCodeExt.ChunkData, HandleChunkData);
        Client.Socket.SetHandler((NeoOpCode)NeoOpCodeExt.ChunkDestroy, HandleChunkDestroy);
        Client.Socket.SetHandler((NeoOpCode)NeoOpCodeExt.TileDestroy, HandleTileDestroy);
        Client.Socket.SetHandler((NeoOpCode)NeoOpCodeExt.ItemUpdate, HandleItemUpdate);
        Client.Socket.SetHandler((NeoOpCode)NeoOpCodeExt.ItemAction, HandleItemAction);
        Client.Socket.SetHandler((NeoOpCode)NeoOpCodeExt.TileCreate, HandleTileCreate);
        Client.Socket.SetHandler((NeoOpCode)NeoOpCodeExt.InventoryPacket, HandleExternalInventoryReceived);
        Client.Socket.SetHandler((NeoOpCode)NeoOpCodeExt.InventoryUpdate, HandleInventoryUpdate);
        Client.Socket.SetHandler((NeoOpCode)NeoOpCodeExt.Interaction, HandleInteraction);
        Client.Socket.SetHandler((NeoOpCode)NeoOpCodeExt.DungeonInteraction, HandleDungeonEnterExit);
        Client.Socket.SetHandler((NeoOpCode)NeoOpCodeExt.AnimationTrigger, HandleAnimationPacket);
        Client.Socket.SetHandler((NeoOpCode)NeoOpCodeExt.RotationPacket, HandleRotationPacket);
        Client.Socket.SetHandler((NeoOpCode)NeoOpCodeExt.ServerData, HandleServerData);
        Client.Socket.SetHandler((NeoOpCode)NeoOpCodeExt.ChatMessage, HandleChatMessage);
        Client.Socket.SetHandler((NeoOpCode)NeoOpCodeExt.Heartbeat, HandleHeartbeat);
        Client.Socket.SetHandler((NeoOpCode)NeoOpCodeExt.ResyncInventory, ResyncInventory);
        Client.Socket.LanIp = HolePunch.GetLocalIPAddress();
        Neo.Logging.Logger.Info("HolePunch LAN IP: " + Client.Socket.LanIp);
        // PlayerPrefs.GetString returns an empty string when the key is missing, so a first run
        // logs an empty PUID.
        Neo.Logging.Logger.Info("PUID: " + PlayerPrefs.GetString(UnityPlayerPrefs.PUID.ToString()));
    }
    protected override void OnError(string message)
    {
        base.OnError(message);
        // show error on popup
        UIManager.Instance.Open(UIElement.Type.Confirm).GetComponent<UIElementConfirm>().Set(UIConfirmType.Info, $"<color=white>{message}</color>");
    }

    protected override void OnConnect()
    {
        base.OnConnect();
        
	    // A first connection sends an empty puid; whatever puid the handshake reply carries is
	    // then saved in HandleHandshake and sent on later connects.
	    if (PlayerPrefs.HasKey(UnityPlayerPrefs.PUID.ToString()))
	    {
	        puid = PlayerPrefs.GetString(UnityPlayerPrefs.PUID.ToString());
	    }
	    else
	    {
	        puid = string.Empty;
	    }
        // send client handshake
        ClientHandshake handshake = new ClientHandshake()
        {
            WelcomeMessage = "Hello Server !!",
            Version = 1,
            puid = puid,
        };
        Client.Socket.Send((NeoOpCode)NeoOpCodeExt.Handshake, handshake);

        // Sets the static HolePunch.cancel flag only after the handshake has been sent on this
        // connection.
        HolePunch.cancel = true;
    }
    protected override void OnDisconnect()
    {
        base.OnDisconnect();

        // The order matters: subscribers still see game state before GameManager.Disconnect runs.
        DisconnectEvents?.Invoke();
        GameManager.Instance.Disconnect();

    }

    protected virtual void HandleHandshake(IMessage message)
    {
        ClientData p = message.AsPacket<ClientData>();
        // On any code other than Success, ClientId and puid keep their old values and NewGame is
        // not called, so the game does not start.
        if (p.Code == ResponseCode.Success)
        {
            Neo.Logging.Logger.Debug("[Host->Client] Handshake: " + p.Message);
            ClientId = p.ClientId;
            puid = p.puid;
            // The stored value is overwritten by every successful handshake, including with an
            // empty string if the reply carries one.
            PlayerPrefs.SetString(UnityPlayerPrefs.PUID.ToString(), puid);
            Debug.LogWarning("Received PUID "+puid);
            GameManager.Instance.NewGame();
        }
        else Neo.Logging.Logger.Warning("[Host->Client] Handshake failed: " + p.Message);
    }

    /// <summary>
    /// Sends the statics set by the handshake together with the chosen player name in Message; if
    /// called before the handshake, ClientId is still -1.
    /// </summary>
    public void RequestPlayer()
    {
        ClientData p = new ClientData()
        {
            ClientId = ClientId,
            puid = puid,
            Message = GameManager.Instance.PlayerName
        };
        Client.Socket.Send((NeoOpCode)NeoOpCodeExt.PlayerRequest, p);
    }
    
    public void HandleServerData(IMessage message)
    {
        ServerData p = message.AsPacket<ServerData>();
        
        // Applies the clock, its time scale and the friend code straight from the packet, with no
        // checks.
        TimeManager.SetTime(p.time);
        TimeManager.TimeScale = p.timeScale;
        GameManager.Instance.SetFriendCode(p.friendCode);
        
    }
    
    protected virtual void HandleChatMessage(IMessage message)
    {
        ChatMessage p = message.AsPacket<ChatMessage>();
        GameManager.Instance.ChatMessageFromPacket( p );
    }

    protected virtual void HandlePlayerSpawn(IMessage message)
    {
        PlayerSpawn p = message.AsPacket<PlayerSpawn>();
        GameManager.Instance.SpawnPlayerFromPacket(p);
    }
    protected virtual void HandlePlayerDespawn(IMessage message)
    {
        PlayerDespawn p = message.AsPacket<PlayerDespawn>();
        GameManager.Instance.DespawnPlayerFromPacket(p);
    }
    protected virtual void HandlePlayerUpdate(IMessage message)
    {
        PlayerUpdate p = message.AsPacket<PlayerUpdate>();
        GameManager.Instance.UpdatePlayerFromPacket(p);
    }

    /// <summary>
    /// The NPC spawn, despawn and update handlers parse the same packet types as the player
    /// handlers. Only the opcode decides whether GameManager's player method or its NPC method
    /// receives the packet.
    /// </summary>
    protected virtual void HandleNpcSpawn(IMessage message)
    {
        PlayerSpawn p = message.AsPacket<PlayerSpawn>(); // this packet works the same way, if that's even a word... :/
        GameManager.Instance.SpawnNpcFromPacket(p);
    }
    protected virtual void HandleNpcDespawn(IMessage message)
    {
        PlayerDespawn p = message.AsPacket<PlayerDespawn>(); // this packet works the same way, if that's even a word... :/
        GameManager.Instance.DespawnNpcFromPacket(p);
    }
    protected virtual void HandleNpcUpdate(IMessage message)
    {
        PlayerUpdate p = message.AsPacket<PlayerUpdate>(); // this packet works the same way, if that's even a word... :/
        GameManager.Instance.UpdateNpcFromPacket(p);
    }
    protected virtual void HandleNpcAggro(IMessage message)
    {
        NpcAggro p = message.AsPacket<NpcAggro>();
        GameManager.Instance.NpcAggroFromPacket(p);
    }

    protected virtual void HandleChunkData(IMessage message)
    {
        ChunkData p = message.AsPacket<ChunkData>();
        MapManager.Instance.map.UnpackChunk(p);
    }
    protected virtual void HandleChunkDestroy(IMessage message)
    {
        ChunkDestroy p = message.AsPacket<ChunkDestroy>();
        // The chunk is looked up from the packet's x and y as a Vector2Int, and the result goes to
        // DestroyChunk without a null check.
        var c = MapManager.Instance.map.GetChunkAt(new Vector2Int(p.x, p.y));
        MapManager.Instance.DestroyChunk(c);
    }

    protected virtual void HandleTileDestroy(IMessage message)
    {
        TileDestroy p = message.AsPacket<TileDestroy>();
        MapManager.Instance.map.DestroyTileAt(p.x, p.y, p.z);
    }

    protected virtual void HandleTileCreate(IMessage message)
    {
        TileDataUpdate tdu = message.AsPacket<TileDataUpdate>();
        MapManager.Instance.map.CreateTileAtChunk(tdu.chunkX,tdu.chunkY,tdu.x,tdu.y,tdu.z,tdu.tileAssetId, tdu.rotation);
    }
    
    protected virtual void HandleItemUpdate(IMessage message)
    {
        ItemData i = message.AsPacket<ItemData>();
        // The map's item state is updated for every packet, whatever its state, before the pickup
        // check below.
        MapManager.Instance.UpdateItems(i);

        if (i.state == ItemData.State.Pickup) //item Pickup, player should remove it from his items in the scene and add it to his inventory
        {
            if (GameManager.Instance.GetPlayerById(i.ActorId) != GameManager.Instance.player) { return; } //the ActorId is not ours
            
            GameManager.Instance.player.PickupItem(i);
        }
    }

    protected virtual void HandleExternalInventoryReceived(IMessage message)
    {
        InventoryData iData = message.AsPacket<InventoryData>();

        // For a Tile target, the external inventory window opens only when the tile was found and
        // the local player is currently interacting with that same tile. Every other target is
        // treated as an equipment inventory.
        if (iData.target == InventoryUpdate.Target.Tile)
        {
            InventoryTile tile = MapManager.Instance.SetInventoryToTile(iData);
            if (tile != null && GameManager.Instance.player.currentInteractable == tile)
            {
                IngameUIManager.Instance.OpenExternalInventory(tile.inventory);
            }
        }
        else
        {
            GameManager.Instance.SetEquipmentInventoryFromPacket(iData);
        }
    }
    //Inventory updates can either be sent between players, or from a player to a tile
    protected virtual void HandleInventoryUpdate(IMessage message)
    {
        InventoryUpdate p = message.AsPacket<InventoryUpdate>();
        
        // ActorToTile and any target not listed here are ignored, so such packets change nothing
        // on this client.
        switch (p.target)
        {
            case InventoryUpdate.Target.Actor:
                GameManager.Instance.ForwardInventoryUpdateToActor(p);
                break;
            case InventoryUpdate.Target.Tile: // Packet from Tile to player
            case InventoryUpdate.Target.TileToTile:
            case InventoryUpdate.Target.TileToActor:
                MapManager.Instance.ForwardInventoryUpdateToInventoryTile(p);
                break;
            case InventoryUpdate.Target.ActorToTile:
                break;
        }
    }


    protected virtual void HandleItemAction(IMessage message)
    {
        ItemAction p = message.AsPacket<ItemAction>();

        GameManager.Instance.UseItemFromPacket(p);
    }

    protected virtual void HandleInteraction(IMessage message)
    {
        InteractData p = message.AsPacket<InteractData>();

        // Chest and Door share one path; other interaction types that are not NPC are ignored.
        if (p.interactionType == InteractData.InteractionType.Chest || p.interactionType == InteractData.InteractionType.Door)
        {
            //make the tile indicated by the position open
            MapManager.Instance.InteractWithTile(p);
        }
        else if (p.interactionType == InteractData.InteractionType.NPC)
        {
            // Any interaction type other than Chest, Door or NPC falls through both branches and
            // is dropped.
            GameManager.Instance.InteractWithActor(p);
        }
    }

    protected virtual void HandleDungeonEnterExit(IMessage message)
    {
        EnterDungeon p = message.AsPacket<EnterDungeon>();
        // The local player gets the Loading state before MapManager starts loading the named
        // dungeon. The same path handles both entering and leaving.
        GameManager.Instance.player.AddState(Actor.State.Loading);
        MapManager.Instance.SetLoading(p.dungeonName);

    }

    protected virtual void HandleAnimationPacket(IMessage message)
    {
        AnimationTriggerPacket p = message.AsPacket<AnimationTriggerPacket>();
        // The actor is looked up only among NPCs, so a trigger aimed at a player or at an unknown
        // id is ignored.
        Actor a = GameManager.Instance.GetNpcById(p.actorID);
        if (a != null)
        {
            a.SetAnimationTrigger(p.triggerId, p.reset);  
        }

    }
    
    protected virtual void HandleRotationPacket(IMessage message)
    {
        RotationPacket p = message.AsPacket<RotationPacket>();
        // As with animation triggers, only NPCs are looked up, and a missing actor leaves the
        // packet unused.
        Actor a = GameManager.Instance.GetNpcById(p.actorId);
        if (a != null)
        {
            a.SetRotation(p.angle, p.turnRate);
        }

    }
    
    /// <summary>
    /// Registered so that heartbeat messages have a handler; it does nothing with them.
    /// </summary>
    protected void HandleHeartbeat(IMessage message)
    {
    }

    /// <summary>
    /// Ignores the message contents. It re-enables and recenters the player inventory UI, then
    /// sends the main inventory and then the equipment inventory as two separate packets, using the
    /// same InventoryPacket opcode that HandleExternalInventoryReceived handles on the way in.
    /// </summary>
    protected virtual void ResyncInventory(IMessage message)
    {
        Player player = GameManager.Instance.player;

        //Resync inventory
        IngameUIManager.Instance.InventoryPlayer.interactable = true;
        IngameUIManager.Instance.InventoryPlayer.RecenterAllItems();
        InventoryData iData = new InventoryData(player.inventory);
        NetworkManager.Instance.Client.Socket.Send((NeoOpCode)NeoOpCodeExt.InventoryPacket, iData);

        InventoryData eiData = new InventoryData(player.equipmentInventory);
        NetworkManager.Instance.Client.Socket.Send((NeoOpCode)NeoOpCodeExt.InventoryPacket, eiData);

    }
}
}
