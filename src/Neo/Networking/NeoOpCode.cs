namespace Neo.Networking
{
    /// <summary>
    /// Message numbers. The game server and the master use these names, and the game client uses
    /// NeoOpCodeExt; names that stand for one message share one number.
    /// </summary>
    public enum NeoOpCode : short
    {
        // Master protocol and handshakes.
        Handshake = 1,
        ClientHandshake = Handshake,
        HostSetup = 2,
        HostRequest = 3,
        Heartbeat = 4,

        // Players and NPCs. The "Player..." names are the NPC messages the client reads as Npc...,
        // the "...Player" names are the player messages; SPAWNER is the client's own update.
        RequestPlayer = 10,
        PlayerUpdate = 11,
        SPAWNER = PlayerUpdate,
        UpdatePlayer = 12,
        SpawnPlayer = 13,
        DespawnPlayer = 14,
        PlayerSpawn = 15,
        NPC_SPAWN = PlayerSpawn,
        PlayerDespawn = 16,
        NPC_DESPAWN = PlayerDespawn,
        NpcAggro = 17,
        AnimationTrigger = 18,
        Rotation = 19,
        PlayerLoadingFinished = 20,
        ChunkLoadComplete = PlayerLoadingFinished,

        // World.
        CHUNK_CREATE = 30,
        CHUNK_DESTROY = 31,
        TileDestroy = 32,
        C2WTileDataChanged = 33,
        Interaction = 34,
        Interact = Interaction,
        EnterDungeon = 35,
        ServerData = 36,
        ChatMessage = 37,

        // Items and inventories.
        ITEM_UPDATE = 40,
        ItemDropped = 41,
        ITEMDROP = ItemDropped,
        CraftItem = 42,
        CRAFTITEM = CraftItem,
        ItemAction = 43,
        ITEMACTION = ItemAction,
        PlayerAction = ItemAction,
        PlayerInventorySync = 44,
        ArmorInventory = PlayerInventorySync,
        OpenInventory = PlayerInventorySync,
        ACTORINVENTORY = PlayerInventorySync,
        InventoryUpdate = 45,
        W2CRemoveItemRequest = InventoryUpdate,
        RequestInventorySync = 46,
    }

    /// <summary>
    /// The game client's names for the same messages (used as (NeoOpCode)NeoOpCodeExt.X).
    /// </summary>
    public enum NeoOpCodeExt : short
    {
        Handshake = (short)NeoOpCode.Handshake,
        Heartbeat = (short)NeoOpCode.Heartbeat,
        PlayerRequest = (short)NeoOpCode.RequestPlayer,
        PlayerSpawn = (short)NeoOpCode.SpawnPlayer,
        PlayerDespawn = (short)NeoOpCode.DespawnPlayer,
        PlayerUpdate = (short)NeoOpCode.UpdatePlayer,
        NpcSpawn = (short)NeoOpCode.PlayerSpawn,
        NpcDespawn = (short)NeoOpCode.PlayerDespawn,
        NpcUpdate = (short)NeoOpCode.PlayerUpdate,
        NpcAggro = (short)NeoOpCode.NpcAggro,
        AnimationTrigger = (short)NeoOpCode.AnimationTrigger,
        RotationPacket = (short)NeoOpCode.Rotation,
        ChunkData = (short)NeoOpCode.CHUNK_CREATE,
        ChunkDestroy = (short)NeoOpCode.CHUNK_DESTROY,
        TileDestroy = (short)NeoOpCode.TileDestroy,
        TileCreate = (short)NeoOpCode.C2WTileDataChanged,
        Interaction = (short)NeoOpCode.Interaction,
        DungeonInteraction = (short)NeoOpCode.EnterDungeon,
        ServerData = (short)NeoOpCode.ServerData,
        ChatMessage = (short)NeoOpCode.ChatMessage,
        ItemUpdate = (short)NeoOpCode.ITEM_UPDATE,
        ItemAction = (short)NeoOpCode.ItemAction,
        InventoryPacket = (short)NeoOpCode.PlayerInventorySync,
        InventoryUpdate = (short)NeoOpCode.InventoryUpdate,
        ResyncInventory = (short)NeoOpCode.RequestInventorySync,
    }

    public enum ResponseCode : byte
    {
        Failure = 0,
        Success = 1,
        Ok = Success,
    }
}
