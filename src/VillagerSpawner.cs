/*
 * Spawns one NPC beside the tile this spawner is set on and removes it when that tile is killed.
 * Spawn searches a box one cell larger than the tile's rotated footprint on every side for a cell
 * not marked wall or water. If it finds none, it marks itself respawning and starts the base
 * Respawn coroutine. Day-time changes are routed to CheckDayTimeSpawn.
 */
using UnityEngine;
using Glade;
using Glade.Actors;
using Glade.Actors.Server;
using Glade.Map;
using Glade.Map.Server;
using Glade.Server;

public class VillagerSpawner : NpcSpawner
{
    private Vector2 spawnPoint;

    void Awake()
    {
        // With no NetworkManager instance the spawner disables itself and never subscribes to
        // day-time changes.
        if (NetworkManager.Instance == null)
        {
            enabled = false;
            return;
        }

        TimeManager.OnDayTimeChange += CheckDayTimeSpawn;
    }

    public override void SetTile(Tile tile)
    {
        base.SetTile(tile);
        // Killing the tile despawns its NPC.
        tile.OnKill += Despawn;
    }

    void Despawn()
    {
        if (NpcInstance != null)
        {
            NpcInstance.GetComponent<NPC>().SetHealth(-1);
        }
    }

    protected override void TrySpawn()
    {
        // At most one NPC exists per spawner; a call while one is alive does nothing.
        if (NpcInstance == null)
        {
            Spawn();
        }
    }

    protected override void Spawn()
    {
        // Cleared first so that a successful spawn ends any respawning state; it is set again only
        // when no free cell is found.
        respawning = false;

        if (!FindEmptySpaceAroundBed())
        {
            respawning = true;
            StartCoroutine(Respawn());
            return;
        }

        NpcInstance = Instantiate(NpcPrefab, spawnPoint, Quaternion.identity);

        var npc = NpcInstance.GetComponent<NPC>();
        npc.OnKill += OnDespawn;
        npc.SetSpawner(this);
        npc.Setup(tile);
    }

    bool FindEmptySpaceAroundBed()
    {
        var dim = tile.tileAsset.GetRotatedColliderBlock(tile.rotation);

        // The scan covers (dim.x+2) by (dim.y+2) cells, starting one cell below and left of the
        // tile, so a 1x1 tile checks a 3x3 block row by row from the bottom.
        for (int y = 0; y < dim.y + 2; y++)
        for (int x = 0; x < dim.x + 2; x++)
        {
            var _chunk = tile.chunk;
            var overlappedX = tile.x + x - 1;
            var overlappedY = tile.y + y - 1;

            // Chunks are 10 cells wide here. A coordinate outside 0..9 maps into the neighbouring
            // chunk, so x = -1 becomes 9 in chunk x-1 and x = 10 becomes 0 in chunk x+1.
            if (overlappedX >= 10 || overlappedY >= 10 ||
                overlappedX < 0 || overlappedY < 0)
            {
                var t = new Chunk.ChunkOverlapTask(tile);

                if (overlappedX >= 10)
                {
                    t.overlappedChunkX = tile.chunk.x + 1;
                    overlappedX -= 10;
                }
                else if (overlappedX < 0)
                {
                    t.overlappedChunkX = tile.chunk.x - 1;
                    overlappedX += 10;
                }
                else
                {
                    t.overlappedChunkX = tile.chunk.x;
                }

                if (overlappedY >= 10)
                {
                    t.overlappedChunkY = tile.chunk.y + 1;
                    overlappedY -= 10;
                }
                else if (overlappedY < 0)
                {
                    t.overlappedChunkY = tile.chunk.y - 1;
                    overlappedY += 10;
                }
                else
                {
                    t.overlappedChunkY = tile.chunk.y;
                }

                _chunk = tile.chunk.map.GetChunkAt(t.overlappedChunkX, t.overlappedChunkY);
                

                // Cells in chunks that the map does not return are skipped.
                if (_chunk == null)
                {
                    continue;
                }
            }
            
            Debug.Log("chunk x "+_chunk.x+" y "+_chunk.y);
            Debug.Log("blockx "+overlappedX+" blocky "+ overlappedY);
            var blockingTile = _chunk.blockingMask[overlappedX, overlappedY];
            
            // The first cell with neither a wall nor a water state wins, which can be a cell under
            // the tile's own footprint.
            if (!blockingTile.HasState(BlockingMaskTile.BlockedState.Wall) && !blockingTile.HasState(BlockingMaskTile.BlockedState.Water))
            {
                spawnPoint = blockingTile.worldPosition;
                return true;
            }
        }

        return false;
    }
}
