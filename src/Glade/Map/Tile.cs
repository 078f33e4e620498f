/*
 * Tile is the abstract base for a placed map cell. It keeps the serializable TileData packet
 * (chunk-local x, y, layer z, health, asset id and rotation), exposes it through properties, and
 * pairs it with the TileAsset that supplies the prefab, footprint and health. SetAsset has to run
 * before Render, RenderPreview or trySetupAffectedTiles, because all of them read tileAsset.
 * Render builds the GameObject, and trySetupAffectedTiles registers the footprint in the chunk's
 * blocking masks, plus the wall masks for wall assets. Kill undoes that registration, clears the
 * chunk's tile slot and calls Destroy, which drops the GameObject and any light source entry.
 * Events let other code react to kills, destruction, damage and world-affect changes.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Glade.Items;

namespace Glade.Map
{
    [Serializable]
    public abstract class Tile
    {
        /// <summary>
        /// Network packet that holds the tile's persistent values; the coordinate, health, asset id
        /// and rotation properties below read and write it directly.
        /// </summary>
        public Neo.Packets.TileData tileData;
        public TileAsset tileAsset;
        /// <summary>
        /// Invoked at the very start of Kill, before the tile is removed from any mask or from the
        /// chunk.
        /// </summary>
        public Action OnKill;
        /// <summary>
        /// Invoked by Destroy only when a GameObject exists, just before that object is destroyed.
        /// </summary>
        public Action OnDestroy;
        public Action<float> OnDamageTaken;
        /// <summary>
        /// Invoked from SetAffectsWorld with the new value, but only while a GameObject exists.
        /// </summary>
        public Action<bool> OnWorldAffectChange;
        /// <summary>
        /// Blocking mask cells this tile occupies. trySetupAffectedTiles fills it and Kill walks it
        /// to undo the registration; it stays null until a setup succeeds.
        /// </summary>
        public BlockingMaskTile[] AffectedTiles;
        

        //Values from tileData only with getters/setters. A bit more readable in code.
        public byte x
        {
            get { return tileData.x; }
            set { tileData.x = value; }
        }
        public byte y
        {
            get { return tileData.y; }
            set { tileData.y = value; }
        }
        public byte z
        {
            get { return tileData.z; }
            set { tileData.z = value; }
        }

        public short health
        {
            get { return tileData.health; }
            set { tileData.health = value; }
        }
        public short healthMax
        {
            // The maximum comes from the asset rather than the packet, so it needs tileAsset to be
            // set.
            get { return (short)tileAsset.health; }
        }
        public short tileAssetId
        {
            get { return tileData.tileAssetId; }
            set { tileData.tileAssetId = value; }
        }
        public TileRotation rotation
        {
            get { return tileData.rotation; }
            set { tileData.rotation = value; }
        }

        public short id
        {
            get { return (short)(chunk.x + x + ((chunk.y +y) << 10) + ((z) << 20));  }
        }

        public bool HasAsset { get { return tileAsset != null; } }
        /// <summary>
        /// Falls back to TileType value 0 when no asset is assigned.
        /// </summary>
        public TileType type { get { return tileAsset == null ? 0 : tileAsset.type; } }
        public GameObject gameObject;
        public Chunk chunk;
        /// <summary>
        /// Starts true. RenderPreview clears it, and Render re-applies a false value through
        /// SetAffectsWorld once a GameObject exists.
        /// </summary>
        public bool AffectsWorld { get; protected set; } = true;

        public Vector3 worldPosition
        {
            // Converts chunk-local coordinates to world space as chunk index times Chunk.size,
            // plus the local offset, plus the map container position. For example, with a chunk
            // size of 10, chunk (2, 1) and local (3, 4) give (23, 14) plus the container offset,
            // while z passes through unchanged.
            get { return new Vector3(chunk.x * Chunk.size + x + chunk.map.container.position.x,
                                        chunk.y * Chunk.size + y + chunk.map.container.position.y,
                                        z); }
        }
        public Tile()
        {

        }
        public Tile(int x, int y, int z, Chunk chunk)
        {
            // Coordinates are narrowed to byte, so any value outside 0 to 255 wraps.
            tileData = new Neo.Packets.TileData();
            this.x = (byte)x;
            this.y = (byte)y;
            this.z = (byte)z;

            this.chunk = chunk;
        }
       
        /// <summary>
        /// Copies the asset id into tileData and resets health to the asset maximum, so calling it
        /// on a damaged tile also restores full health.
        /// </summary>
        public virtual void SetAsset(TileAsset tileAsset)
        {
            this.tileAsset = tileAsset;
            this.tileAssetId = (short)tileAsset.id;
            this.health = (short)tileAsset.health;
        }

        /// <summary>
        /// Half the first frame's size in tile units; this is an offset from the tile's corner, not
        /// a world position.
        /// </summary>
        public Vector2 GetCenter()
        {
            return new Vector2(tileAsset.frames[0].width / 2f, tileAsset.frames[0].height / 2f);
        }

        /// <summary>
        /// World-space rectangle with the first frame's size, starting at the tile's world
        /// position.
        /// </summary>
        public Rect GetRect()
        {
            return new Rect(new Vector2(worldPosition.x, worldPosition.y), new Vector2(tileAsset.frames[0].width, tileAsset.frames[0].height) );
        }

        public virtual GameObject Render()
        {
            if (tileAsset == null)
            {
                Debug.LogWarning("Could not render Tile. No TileAsset assigned for " + x + ", " + y);
                return null;
            }
            // A repeated Render destroys the previous GameObject before building a new one; that
            // happens even if the prefab check below then returns null.
            if (gameObject != null)
            {
                Debug.LogWarning("GameObject already exists for Tile " + x + ", " + y);
                GameObject.Destroy(gameObject);
            }
            if (tileAsset.prefab == null)
            {
                Debug.LogWarning("Could not render Tile. No Prefab assigned for TileAsset " + tileAsset.name);
                return null;
            }

            if (tileAsset.Rotatable)
            {
                // Rotatable assets pick the prefab for the stored rotation, and Down maps to the
                // base prefab.
                gameObject = GameObject.Instantiate(tileAsset.GetRotationPrefab(this.rotation));
            }
            else
            {
                gameObject = GameObject.Instantiate(tileAsset.prefab);
            }
            // Each TileWorld component on the new object receives a back-reference to this tile.
            var worldScripts = gameObject.GetComponents<TileWorld>();
            if(worldScripts != null)
            {
                foreach (TileWorld worldScript in worldScripts)
                {
                    worldScript.SetTile(this);
                }
            }
                        
            // Shifts the object left so the sprite is centred over its collider footprint by
            // (frame width - collider width) / 2; for example, a 3-wide frame over a 1-wide
            // collider moves left by 1.
            float assetOffsetX = (GetCenter().x *2 - (this.tileAsset.colliderBlock.x)) * 0.5f;
            float assetOffsetY = GetCenter().y- tileAsset.colliderBlock.y/2;
            if (tileAsset.popup)
            {
                // Position uses the chunk-local x and y, and the depth comes from the chunk's
                // mapping of layer z.
                gameObject.transform.position = new Vector3(x - assetOffsetX, y, chunk.GetWorldZForLayer(z));
            }
            else
            {
                gameObject.transform.position = new Vector3(x - assetOffsetX, y, chunk.GetWorldZForLayer(z));
            }

            // SetAffectsWorld only notifies the chunk and listeners while a GameObject exists, so
            // a tile marked as not affecting the world before rendering is re-notified here.
            if (!AffectsWorld)
                SetAffectsWorld(false);

            
            return gameObject;
        }
        /// <summary>
        /// Builds a non-interactive copy: AffectsWorld is cleared, TileWorld scripts are not
        /// linked, z is 0, and the Rigidbody2D and BoxCollider2D are removed.
        /// </summary>
        public GameObject RenderPreview()
        {
            AffectsWorld = false;
            if (tileAsset == null)
            {
                Debug.LogWarning("NO ASSET FOR TILE " + x + ", " + y);
                return null;
            }
            if (gameObject != null)
            {
                Debug.LogWarning("GO ALREADY EXISTS FOR TILE " + x + ", " + y);
                GameObject.Destroy(gameObject);
            }

            if (tileAsset.Rotatable)
            {
                gameObject = GameObject.Instantiate(tileAsset.GetRotationPrefab(this.rotation));
            }
            else
            {
                gameObject = GameObject.Instantiate(tileAsset.prefab);
            }

            float assetOffsetX = (GetCenter().x * 2 - (this.tileAsset.colliderBlock.x)) * 0.5f;
            float assetOffsetY = GetCenter().y - tileAsset.colliderBlock.y / 2;

            if(tileAsset.popup)
            {
                gameObject.transform.position = new Vector3(x - assetOffsetX, y, 0);
            }
            else
            {
                gameObject.transform.position = new Vector3(x - assetOffsetX, y, 0);
            }
            
           GameObject.Destroy(gameObject.GetComponent<Rigidbody2D>());
            GameObject.Destroy(gameObject.GetComponent<BoxCollider2D>());

            return gameObject;
        }



        /// <summary>
        /// Order matters here. OnKill fires first, then each occupied mask cell drops this tile as
        /// a blocker and as a wall, and UnRegisterTile ignores cells held by another tile. After
        /// that the chunk slot is cleared and Destroy removes the visuals.
        /// </summary>
        public virtual void Kill()
        {
            OnKill?.Invoke();

            var tileAsset = this.tileAsset;

            Debug.Log("Killing tile");
            if (AffectedTiles != null)
            {
                foreach (var affectedTile in AffectedTiles)
                {
                    affectedTile.RemoveBlockingTile(this);
                    affectedTile.chunk.wallMask[affectedTile.x, affectedTile.y].UnRegisterTile(this);
                }
            }

            // remove from chunk array
            chunk.tiles[z, y, x] = null;

            Destroy();
        }
        /// <summary>
        /// Does nothing when there is no GameObject, and in that case the light source entry is not
        /// removed either.
        /// </summary>
        public virtual void Destroy()
        {
            if(gameObject != null)
            {
                OnDestroy?.Invoke();
               GameObject.Destroy(gameObject);
                if(tileAsset.isLight)
                {
                    chunk.map.LightSources.Remove(this);
                }
            }
        }
      
        /// <summary>
        /// Light assets join the map's LightSources list here, before any early return; Destroy
        /// removes them again.
        /// </summary>
        public virtual Chunk.ChunkOverlapTask trySetupAffectedTiles()
        {
            if(tileAsset.isLight)
            {
                chunk.map.LightSources.Add(this);
            }
            Chunk.ChunkOverlapTask chunkTask = null;

            int i = 0;
            // The buffer is sized from the unrotated footprint; rotation only swaps width and
            // height, so the cell count stays the same.
            int totalTilesToCheck = tileAsset.colliderBlock.x * tileAsset.colliderBlock.y; 
            BlockingMaskTile[] tilesToCheck = new BlockingMaskTile[totalTilesToCheck];
            bool missingChunks = false;
            //Special handling of tiles taking up one block only
            if (tileAsset.FlaggedBlockedState == (BlockingMaskTile.BlockedState)0 &&
                tileAsset.RemovedBlockedStates == (BlockingMaskTile.BlockedState)0 && 
                tileAsset.colliderBlock.x == 1 &&
                tileAsset.colliderBlock.y == 1)
            {
                // A single-cell tile with no flag or removal states takes a shortcut: its own cell
                // is its only affected tile, and it registers no wall.
                this.chunk.blockingMask[x, y].AddBlockingTile(this);
                AffectedTiles = new BlockingMaskTile[] { this.chunk.blockingMask[x, y] };
                return null;
            }

            bool isWall = tileAsset is TileAssetWall;
            //build a list of the tiles we need to check
            Vector2Int blockCheckModifier = tileAsset.GetRotatedColliderBlock(this.rotation);
            for (int blockOffsetY = 0; blockOffsetY < blockCheckModifier.y; blockOffsetY++)
            {
                for (int blockOffsetX = 0; blockOffsetX < blockCheckModifier.x; blockOffsetX++)
                {
                    Chunk blockChunk = chunk;
                    int blockX = x + blockOffsetX;
                    int blockY = y + blockOffsetY;
                    //The block-check goes across chunk boundaries. When we find that situation, we need to get the chunk of that block
                    //And then adjust the block coords to the chunk.
                    //Example: Tile coord is 9 and 1 block needs checking. We need a chunk with index x+1 and then need to correct the cordinates to 0.
                    if (blockX >= Chunk.size || blockY >= Chunk.size)
                    {
                        // Footprints extend only toward positive x and y, so a crossing leads to
                        // the chunk at index + 1 on that axis, and one Chunk.size is subtracted
                        // from the coordinate.
                        Chunk.ChunkOverlapTask overlapTask = new Chunk.ChunkOverlapTask(this);
                        if (blockX >= Chunk.size)
                        {
                            overlapTask.overlappedChunkX = this.chunk.x + 1;
                            blockX -= Chunk.size;
                        }
                        else
                        {
                            overlapTask.overlappedChunkX = this.chunk.x;
                        }
                        if (blockY >= Chunk.size)
                        {
                            overlapTask.overlappedChunkY = this.chunk.y + 1;
                            blockY -= Chunk.size;
                        }
                        else
                        {
                            overlapTask.overlappedChunkY = this.chunk.y;
                        }
                        blockChunk = this.chunk.map.GetChunkAt(overlapTask.overlappedChunkX, overlapTask.overlappedChunkY);
                        Debug.Log("blockx " + blockX + " blocky " + blockY);
                        // When the neighbouring chunk is not loaded, setup stops and returns the
                        // overlap task naming that chunk. Nothing is registered, and AffectedTiles
                        // keeps its previous value.
                        if (blockChunk == null)
                        {
                            Debug.Log("CHUNK DOES NOT EXIST YET!");
                            chunkTask = overlapTask;
                            missingChunks = true;
                            break;
                        }
                    }
                    // These temporary entries only carry the target chunk and coordinates; the
                    // real mask cells are fetched from blockingMask in the registration loop.
                    BlockingMaskTile checkedTile = new BlockingMaskTile(blockX, blockY, 0, blockChunk);
                    tilesToCheck[i] = checkedTile;
                    checkedTile.AddBlockedState(tileAsset.FlaggedBlockedState);

                    i++;
                }
                if (missingChunks)
                    break;
            }

            // Registration starts only after every cell has resolved to a loaded chunk, so a tile
            // is never half-registered.
            if (!missingChunks)
            {
                AffectedTiles = new BlockingMaskTile[totalTilesToCheck];
                int j = 0;
                List<Chunk> affectedChunks = new List<Chunk>();
                // On the client, other chunks that this footprint spills into need their blockers
                // refreshed, and affectedChunks keeps each such chunk once.
                bool isClient = this.chunk is Client.ChunkClient;
                foreach (BlockingMaskTile blockingMaskTile in tilesToCheck)
                {
                    var maskTile = blockingMaskTile.chunk.blockingMask[blockingMaskTile.x, blockingMaskTile.y];
                    maskTile.AddBlockingTile(this);
                    AffectedTiles[j] = maskTile;
                    // Wall assets also claim the wall mask cell, which cascades edge updates to
                    // that cell's neighbours.
                    if (isWall)
                        blockingMaskTile.chunk.wallMask[blockingMaskTile.x, blockingMaskTile.y].RegisterTile(this);

                    j++;

                    //The loop might check blocking tiles in another chunk. When this is a clientchunk, we need to update these chunk's blockers.
                    if (isClient && blockingMaskTile.chunk != this.chunk && !affectedChunks.Contains(blockingMaskTile.chunk))
                    {
                        affectedChunks.Add(blockingMaskTile.chunk);
                    }
                }
                //Update blockers of all chunks that we affected.
                if (isClient)
                {
                    // The refresh runs once per touched chunk after all cells are registered,
                    // using the current placement-mode asset.
                    foreach (var affectedChunk in affectedChunks)
                    {
                        ((Client.ChunkClient)affectedChunk).UpdateBlockers(Client.MapManager.Instance.PlacementModeTileAsset);
                    }
                }
            }
            // Null on success; otherwise the pending overlap task.
            return chunkTask;
        }

        /// <summary>
        /// The base version only raises OnDamageTaken with the damage. Health is not changed here,
        /// and the actor and force flag are left to overrides.
        /// </summary>
        public virtual void DamageApply(int damage,Actors.Actor damagingActor, bool forceDestructable = false)
        {
            OnDamageTaken?.Invoke(damage);            
        }

        /// <summary>
        /// Toggles the GameObject, and is silently ignored before Render.
        /// </summary>
        public void SetVisible(bool visible)
        {
            if (gameObject != null)
            {
                gameObject.SetActive(visible);
            }
        }
        /// <summary>
        /// The flag is always stored, but chunk.OnTileChanged and OnWorldAffectChange run only once
        /// a GameObject exists.
        /// </summary>
        public virtual void SetAffectsWorld(bool active)
        {
            AffectsWorld = active;

            if (gameObject != null)
            {
                chunk.OnTileChanged(this);
                OnWorldAffectChange?.Invoke(active);
            }

        }
    }
}
