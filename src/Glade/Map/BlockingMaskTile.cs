/*
 * Keeps, for one map cell, a bit mask of the occupied layer kinds and the list of tiles that set
 * those bits, so placements can be tested against the mask. AddBlockingTile and RemoveBlockingTile
 * keep three things in step: the list, a slot array with one slot per kind, and the mask. A tile
 * can also clear bits for the cell through its RemovedBlockedStates, which switches off other
 * blockers whose flags match exactly; removing that tile puts them back. The IsPlacementAllowed
 * pair tests an asset's flags against the mask, and getImpossibleTile uses the relaxed check to
 * find a blocker that no longer fits.
 */
using Neo;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Glade.Map
{
    public class BlockingMaskTile : Tile
    {
        /// <summary>
        /// Tiles with a nonzero FlaggedBlockedState that sit on this cell, in insertion order; they
        /// may belong to other chunks (see Destroy).
        /// </summary>
        private List<Tile> blockerTiles;
        /// <summary>
        /// Seven slots: 0 Floor, 1 FloorDeko, 2 FloorDekoDeko, 3 Wall, 4 WallDeko, 5 Water, and 6
        /// for a flag-less non-deko tile; a newer tile of the same kind overwrites its slot.
        /// </summary>
        public Tile[] TileMaskMap;
        public BlockedState blockedState;
        /// <summary>
        /// Counts the enum names, so 6 for the members below.
        /// </summary>
        public static int blockedStateCount = System.Enum.GetNames(typeof(BlockedState)).Length;
        /// <summary>
        /// Each member is its own bit, so states combine with | and are tested with &amp;.
        /// </summary>
        [Serializable, Flags]
        public enum BlockedState
        {
            Water = 1 << 0,
            Floor = 1 << 1,
            FloorDeko = 1 << 2,
            FloorDekoDeko = 1 << 3,
            Wall = 1 << 4,
            WallDeko = 1 << 5,
        }

        /// <summary>
        /// Allowed only when no flagged bit is already set, every required bit is set and no
        /// forbidden bit is set. Example: with mask Floor|Wall, flagged FloorDeko, required Floor
        /// and forbidden Water, the result is true; with flagged Wall it is false.
        /// </summary>
        public bool IsPlacementAllowed(BlockedState flaggedState, BlockedState requiredState, BlockedState forbiddenState)
        {

            bool hasRequiredCondition = (blockedState & requiredState) == requiredState;
            if (requiredState == 0) // special case, because (x & 0) == 0 is always true
                hasRequiredCondition = true;
            bool hasForbiddenCondition = (blockedState & forbiddenState) != 0;
            if (forbiddenState == 0) // special case, because (x & 0) == 0 is always true
                hasForbiddenCondition = false;
            return (!((blockedState & flaggedState) != 0) && hasRequiredCondition && !hasForbiddenCondition);
        }
        /// <summary>
        /// Differs from IsPlacementAllowed in two ways: flagged bits are not checked, and the
        /// required test passes if any required bit is set, with RemovedState bits counted as
        /// present. Example: mask Wall, required Floor, removed Floor gives (Wall|Floor)&amp;Floor
        /// != 0, so the result is true unless a forbidden bit is set.
        /// </summary>
        public bool IsPlacementAllowedIgnoreSelf(BlockedState flaggedState, BlockedState requiredState, BlockedState forbiddenState, BlockedState RemovedState)
        {
            bool hasRequiredCondition = false;
            if (requiredState == 0) // special case, because (x & 0) == 0 is always true
                hasRequiredCondition = true;
            else if (RemovedState != 0)
                hasRequiredCondition = ((blockedState | RemovedState) & requiredState) != 0;
            else
                hasRequiredCondition = (blockedState & requiredState) != 0;
            bool hasForbiddenCondition = (blockedState & forbiddenState) != 0;
            if (forbiddenState == 0) // special case, because (x & 0) == 0 is always true
                hasForbiddenCondition = false;
            return hasRequiredCondition && !hasForbiddenCondition;
        }



        public bool IsPlacementAllowed(TileAsset asset)
        {
            return IsPlacementAllowed(asset.FlaggedBlockedState, asset.RequiredPlacementCondition, asset.ForbiddenPlacementCondition);
        }
        /// <summary>
        /// getImpossibleTile uses this on tiles already in the cell, whose own removed bits would
        /// otherwise fail their required check.
        /// </summary>
        public bool IsPlacementAllowedIgnoreSelf(TileAsset asset)
        {
            return IsPlacementAllowedIgnoreSelf(asset.FlaggedBlockedState, asset.RequiredPlacementCondition, asset.ForbiddenPlacementCondition, asset.RemovedBlockedStates);
        }

        public void AddBlockedState(BlockedState addedState)
        {
            blockedState = (blockedState | addedState);
        }
        public void RemoveBlockingState(BlockedState removedState)
        {
            blockedState = (blockedState & ~removedState);
        }
        /// <summary>
        /// Clears the given bits and switches off each blocker whose flags equal them exactly; a
        /// blocker that shares only some of the bits keeps affecting the world.
        /// </summary>
        public void DisableRemovedFlaggedTiles(BlockedState DisabledTileState)
        {
            if (DisabledTileState == 0) // special case, because (x & 0) == 0 is always true
                return;
            RemoveBlockingState(DisabledTileState);
            foreach (var tile in blockerTiles)
            {
                if (tile.tileAsset.FlaggedBlockedState == DisabledTileState)
                    tile.SetAffectsWorld(false);
            }
        }
        /// <summary>
        /// RemoveBlockingTile has already taken the leaving tile out of blockerTiles. Each
        /// remaining blocker whose flags equal the given state exactly is switched back on.
        /// Example: given Floor|Water, a blocker flagged Floor restores Floor but is not switched
        /// on.
        /// </summary>
        public void EnableRemovedFlaggedTiles(BlockedState DisabledTileState)
        {
            if (DisabledTileState == 0) // special case, because (x & 0) == 0 is always true
                return;
            foreach (var tile in blockerTiles)
            {
                // Only the bits that a remaining blocker sets come back.
                AddBlockedState(tile.tileAsset.FlaggedBlockedState & DisabledTileState);
                if (tile.tileAsset.FlaggedBlockedState == DisabledTileState)
                    tile.SetAffectsWorld(true);
            }
        }

        /// <summary>
        /// The new tile's bits are set before its RemovedBlockedStates are cleared, so any bit in
        /// both ends up cleared.
        /// </summary>
        public void AddBlockingTile(Tile tile)
        {
            // A tile with several flags fills several slots.
            var flags = tile.tileAsset.FlaggedBlockedState;
            if (flags != 0)
                blockerTiles.Add(tile);
            if (flags.HasFlag(BlockedState.Floor))
                TileMaskMap[0] = tile;
            if (flags.HasFlag(BlockedState.FloorDeko))
                TileMaskMap[1] = tile;
            if (flags.HasFlag(BlockedState.FloorDekoDeko))
                TileMaskMap[2] = tile;
            if (flags.HasFlag(BlockedState.Wall))
                TileMaskMap[3] = tile;
            if (flags.HasFlag(BlockedState.WallDeko))
                TileMaskMap[4] = tile;
            if (flags.HasFlag(BlockedState.Water))
                TileMaskMap[5] = tile;
            if (flags == 0 && !tile.tileAsset.isDeko)
                TileMaskMap[6] = tile;

            AddBlockedState(tile.tileAsset.FlaggedBlockedState);
            DisableRemovedFlaggedTiles(tile.tileAsset.RemovedBlockedStates);
        }
        public void RemoveBlockingTile(Tile tile)
        {
            var flags = tile.tileAsset.FlaggedBlockedState;

            if (flags != 0)
                blockerTiles.Remove(tile);

            if (flags.HasFlag(BlockedState.Floor))
                TileMaskMap[0] = null;
            if (flags.HasFlag(BlockedState.FloorDeko))
                TileMaskMap[1] = null;
            if (flags.HasFlag(BlockedState.FloorDekoDeko))
                TileMaskMap[2] = null;
            if (flags.HasFlag(BlockedState.Wall))
                TileMaskMap[3] = null;
            if (flags.HasFlag(BlockedState.WallDeko))
                TileMaskMap[4] = null;
            if (flags.HasFlag(BlockedState.Water))
                TileMaskMap[5] = null;
            // This is cleared for any flag-less tile, whether deko or not.
            if (flags == 0)
                TileMaskMap[6] = null;

            // The tile is no longer in blockerTiles, so its own flags are not restored here; they
            // are cleared on the next line, after the restore.
            EnableRemovedFlaggedTiles(tile.tileAsset.RemovedBlockedStates);

            RemoveBlockingState(tile.tileAsset.FlaggedBlockedState);
        }

        /// <summary>
        /// True only if every bit of state is set, so HasState(0) is true.
        /// </summary>
        public bool HasState(BlockedState state)
        {
            return (blockedState & state) == state;
        }

        /// <summary>
        /// Returns the first blocker, in insertion order, that fails the relaxed check against the
        /// current mask, or null.
        /// </summary>
        public Tile getImpossibleTile()
        {
            foreach (var tile in blockerTiles)
            {
                if (!IsPlacementAllowedIgnoreSelf(tile.tileAsset))
                {
                    Debug.Log("Impossible tile " + tile.tileAsset.type.ToString());
                    return tile;
                }
            }
            return null;
        }

        /// <summary>
        /// Largest z among the blockers; 0 when there are none.
        /// </summary>
        public int getHighestBlockingTileLayer()
        {
            int max = 0;
            foreach (var tile in blockerTiles)
            {
                if (tile.z > max)
                    max = tile.z;
            }
            return max;
        }

        /// <summary>
        /// Before the base teardown, each blocker from another chunk gets an overlap task queued on
        /// its own chunk, carrying this cell's coordinates cast to int.
        /// </summary>
        public override void Destroy()
        {
            if (blockerTiles != null)
            {
                foreach (var tile in blockerTiles)
                {
                    if (tile != null && tile.chunk != this.chunk)
                        tile.chunk.overlapTasks.Add(new Chunk.ChunkOverlapTask(tile, (int)x, (int)y));
                }
            }
            base.Destroy();
        }
        /// <summary>
        /// Starts with no blockers, an empty mask and seven empty slots.
        /// </summary>
        public BlockingMaskTile(int x, int y, int z, Chunk chunk) : base(x, y, z, chunk)
        {
            blockerTiles = new List<Tile>();
            TileMaskMap = new Tile[7];
        }

    }
}
