using System.Collections.Generic;
using Glade.Actors;
using Glade.Items;
using Neo.Networking;
using Neo.Packets;
using UnityEngine;

namespace Glade.Map.Server
{
    /// <summary>
    /// Server tile: it owns the tile's health, drops the asset's loot when destroyed, tells the
    /// chunk's players about the destruction and keeps non-walkable tiles on the chunk's nav mesh.
    /// </summary>
    public class TileServer : Tile
    {
        public TileServer(int x, int y, int z, Chunk chunk) : base(x, y, z, chunk) { }

        private ChunkServer chunkServer => (ChunkServer)chunk;

        /// <summary>
        /// Outline of the rotated footprint in world units, counter-clockwise from the top left:
        /// (x,y+h), (x,y), (x+w,y), (x+w,y+h). ChunkServer.ApplyNavCollider joins a tile's right
        /// side (points 2,3) to the next tile's left side (points 1,0).
        /// </summary>
        public List<Vector2> GetNavCollider()
        {
            Vector2Int size = tileAsset.GetRotatedColliderBlock(rotation);
            Vector3 p = worldPosition;
            return new List<Vector2>
            {
                new Vector2(p.x, p.y + size.y),
                new Vector2(p.x, p.y),
                new Vector2(p.x + size.x, p.y),
                new Vector2(p.x + size.x, p.y + size.y)
            };
        }

        public override Chunk.ChunkOverlapTask trySetupAffectedTiles()
        {
            Chunk.ChunkOverlapTask task = base.trySetupAffectedTiles();
            if (!tileAsset.isWalkable && !chunkServer.navMeshTiles.Contains(this))
                chunkServer.AddNavMeshTile(this, GetNavCollider());
            return task;
        }

        /// <summary>
        /// Spawns each loot table entry that passes its probability roll (1..100), with an amount
        /// in minAmount..maxAmount, at the tile's centre.
        /// </summary>
        public void DropResources()
        {
            if (tileAsset == null || tileAsset.lootTable == null)
                return;
            Vector3 position = worldPosition + new Vector3(0.5f, 0.5f);
            foreach (LootTable loot in tileAsset.lootTable)
            {
                int amount = Random.Range(loot.minAmount, loot.maxAmount + 1);
                if (Random.Range(1, 101) <= loot.probability && amount > 0)
                    chunkServer.SpawnItem(loot.collectable, amount, position);
            }
        }

        public override void DamageApply(int damage, Actor damagingActor, bool forceDestructable = false)
        {
            base.DamageApply(damage, damagingActor, forceDestructable);
            if (tileAsset == null || (!tileAsset.destructable && !forceDestructable))
                return;

            health = (short)Mathf.Max(0, health - damage);
            if (health == 0)
                Kill();
        }

        /// <summary>
        /// Drops the loot, clears the tile and sends its destruction (world position and layer) to
        /// the chunk's players.
        /// </summary>
        public override void Kill()
        {
            Vector3 position = worldPosition;
            DropResources();
            base.Kill();
            chunkServer.RemoveNavMeshTile(this);
            chunkServer.Broadcast(NeoOpCode.TileDestroy, new TileDestroy { x = (int)position.x, y = (int)position.y, z = z });
            chunkServer.OnTileChanged(this);
        }
    }
}
