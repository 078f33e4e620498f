/*
 * Damageable resource tile that forwards health to the underlying Tile and adds client-side
 * feedback. For plain wall tiles, DamageApply plays a damage animation and passes the hit on to
 * the attached blocking tiles instead of damaging this tile. Otherwise it damages the tile and
 * spawns a floating damage number. SetTile hooks a death effect to the tile's OnKill event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Glade.Map;
using Neo.Networking;
using Neo.Logging;
using Glade;
using Glade.Audio;
using Glade.Server;
using Glade.Client;
using Glade.Actors;
using Glade.Actors.Client;
using Glade.Actors.Server;
using Glade.Items;

using Physics = UnityEngine.Physics2D;

namespace Glade.Map
{
    public class TileResourceWorld : TileWorld, IDamageable
    {
        TileAnimator damageAnimator;
        
        void Start()
        {
            // The animator is looked up in Start, so DamageApply needs a TileAnimator on the same
            // object.
            damageAnimator = GetComponent<TileAnimator>();
        }
        public override void SetTile(Tile tile)
        {
            base.SetTile(tile);

            // Subscribed on both client and server, unlike BedTile's server-only handler.
            tile.OnKill += PlayDeathFX;

        }


        public void PlayDeathFX()
        {
            if (tile.tileAsset.deathFX == PrefabManager.PrefabType.Null)
            {
                return;
            }
            Vector3 spawnpoint = tile.worldPosition;
            // Only x is shifted by the tile centre; y stays at the tile's world position. The
            // effect object is removed after one second.
            spawnpoint.x += tile.GetCenter().x;
            GameObject tileDeathFX = Instantiate(PrefabManager.GetPrefabByType(tile.tileAsset.deathFX), spawnpoint, Quaternion.identity);
            Destroy(tileDeathFX, 1f);
        }


        public short Health
        {
            get
            { return tile.health; }
            set
            { tile.health = value; }
        }
        public short HealthMax
        {
            get
            { return tile.healthMax; }
        }
        public List<DamageModifier> DamageModifiers
        {
            get
            { return tile.tileAsset.DamageModifiers; }
        }
        public MaterialTier MaterialTier
        {
            get
            { return tile.tileAsset.materialTier; }
        }

        public Action<IDamageable, short> OnHpChange
        {
            get { return null; }
        }
        public Action<IDamageable> OnKill
        {
            get { return null; }
        }

        public short DamageApply(int damage, Actor damagingActor)
        {
            bool flaggedForRedistribution = false;
            // Only plain walls qualify; a state with both the Wall and WallDeko flags takes the
            // damage itself.
            if(tile.tileAsset.FlaggedBlockedState.HasFlag(BlockingMaskTile.BlockedState.Wall) && !tile.tileAsset.FlaggedBlockedState.HasFlag(BlockingMaskTile.BlockedState.WallDeko))
            {
                foreach(BlockingMaskTile affectedBlockingTile in tile.AffectedTiles)
                {
                    // Checks index 4 of each affected mask tile's map, and each non-null entry
                    // takes the full damage.
                    if(affectedBlockingTile.TileMaskMap[4] != null)
                    {
                        affectedBlockingTile.TileMaskMap[4].DamageApply(damage,damagingActor,false);
                        flaggedForRedistribution = true;
                    }
                }
            }

            if (flaggedForRedistribution)
            {
                // When any mask tile took the hit, this tile only animates and reports 0, and its
                // own health stays unchanged.
                damageAnimator.DamageApply(((float)damage / tile.tileAsset.health) * 5f);
                return 0;
            }


            

            // The cast keeps the division fractional: 10 damage on an asset with 50 health gives
            // 10/50*5 = 1.0 instead of 0.
            damageAnimator.DamageApply(((float)damage / tile.tileAsset.health) * 5f);
            tile.DamageApply(damage, damagingActor, false);

            // client: create damage indicator
            CreateDamageIndicator(damage);


            // server: broadcast Hp Change event
            OnHpChange?.Invoke(this, (short)damage);
            // Returns the health left after the hit.
            return Health;
        }

        private void CreateDamageIndicator(int damage)
        {
            // Null tiles get no indicator.
            if (tile.type == TileType.Null)
            {
                return;
            }

            // create damage indicator
            GameObject damageIndicatorPrefab = PrefabManager.GetPrefabByType(PrefabManager.PrefabType.DamageIndicator);
            Vector3 position = tile.GetRect().center;

            // One random value scales Vector2.one, so x and y shift by the same amount, between
            // -0.25 and 0.25 along the diagonal.
            Vector3 randomOffset = UnityEngine.Random.Range(-0.25f, 0.25f) * Vector2.one;

            GameObject damageIndicatorObject = Instantiate(damageIndicatorPrefab, position + randomOffset, Quaternion.identity);
            Glade.UI.DamageIndicator damageIndicator = damageIndicatorObject.GetComponent<Glade.UI.DamageIndicator>();
            damageIndicator.SetValue(damage);
        }

        public void DropResources()
        {

        }
    }
} // namespace Glade.Map
