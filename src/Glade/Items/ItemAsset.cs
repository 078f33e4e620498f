/*
 * Base data asset for items, holding display data, stacking limits, a projectile and timing
 * values. OnAction is the client use path and OnActionServer is the server path. Both spawn the
 * projectile in front of the owner, point it along the aim and mark the owner busy. Only the
 * client path sets a depth and plays sounds. Subclasses override these methods and the empty equip
 * hooks to change behaviour.
 */
using Glade.Actors;
using Glade.Actors.Client;
using Glade.Actors.Server;
using Glade.Audio;
using Glade.Crafting;
using Glade.Items;
using Glade.Map;
using Glade.Projectiles;
using System;
using System.Collections;
using System.Collections.Generic;
using SubjectNerd.Utilities;
using UnityEngine;

namespace Glade.Items
{
    [CreateAssetMenu(fileName = "New Item", menuName = "Glade/Items/Item", order = 1)]
    public class ItemAsset : ScriptableObject
    {
        public int uniqueId = -1;

        public ItemType type;
        public string displayName;
        public string description;
        public int maxStacks = 99;
        public bool twoHanded = false;
        public Vector2 collider = new Vector2(.5f, .2f);
        public Sprite sprite;
        public ProjectileAsset projectileAsset = null;
        public float delay = 0.5f;
        [Tooltip("How much percent of the delay time will the attackstate be present on the actor?")]
        [Range(0f, 1f)]
        public float attackStateDurationPercentage = 0.5f;
        /// <summary>
        /// Share of delay the owner spends busy after a use; the defaults give 0.5 × 0.3 = 0.15
        /// seconds.
        /// </summary>
        [Range(0f, 1f)]
        public float busyStateDurationPercentage = 0.3f;

        [HideInInspector]
        public Vector2 NodeEditorPosition;

        public AudioAsset sfx = null;

        [Reorderable]
        public List<RecipeAsset> unlockedRecipesOnPickup;

        /// <summary>
        /// True when at least one recipe is listed.
        /// </summary>
        public bool unlocksRecipes
        {
            get
            {
                return unlockedRecipesOnPickup.Count > 0;
            }
        }

        public void OnEnable()
        {
            // Derives type from the asset name by removing underscores and then turning spaces
            // into underscores, so "Iron Sword" becomes Iron_Sword. A name with no matching enum
            // member leaves type at the enum's default value and only logs a warning.
            if (!Enum.TryParse<ItemType>(name.Replace("_", "").Replace(' ', '_'), out this.type))
            {
                Debug.LogWarning($"Failed to set ItemType for {this.displayName}. Rebuild ItemTypesIndex.dll via ItemCatalog on MapManager and come back to refresh the type!");
            }
        }

        public virtual bool OnAction(Actor owner, Vector2 aimVector, Vector3 position)
        {
            // Computes the spawn offset from the owner. An aim of (3, 4) normalizes to (0.6, 0.8),
            // giving 0.3 along x and 0.4 + 0.25 = 0.65 along y.
            Vector3 projPos = owner.Position + (aimVector.normalized * 0.5f) + new Vector2(0.0f, 0.25f);
            projPos.z = 0.8f;

            // Without a projectile asset nothing spawns, the owner is not set busy, and the method
            // returns false.
            if (projectileAsset == null)
            {
                Debug.LogWarning("No ProjectileAsset set in ItemAction::OnAction");
                return false;
            }

            GameObject go = Instantiate(projectileAsset.prefab, projPos, Quaternion.identity);
            // Turns the prefab so its up axis points along the aim.
            go.transform.rotation = Quaternion.FromToRotation(Vector3.up, aimVector);
            Projectile projectile = go.GetComponent<Projectile>();
            projectile.SetAsset(projectileAsset);
            projectile.SetOwner(owner);

            if (projectileAsset.sfx != null)
            {
                projectileAsset.sfx.PlayOneShot(go);
            }

            // busy mechanic implementation
            owner.SetBusy(this.delay * this.busyStateDurationPercentage);

            if (sfx != null)
                sfx.PlayOneShot(owner.gameObject);

            return true;
        }

        public virtual void OnActionServer(Actor owner, Vector2 aimVector, Vector3 position)
        {
            // Same spawn as the client path, except z is left as computed and no sound plays.
            Vector3 projPos = owner.Position + (aimVector.normalized * 0.5f) + new Vector2(0.0f, 0.25f);

            if (projectileAsset == null)
            {
                Debug.LogWarning("No ProjectileAsset set in ItemAction::OnAction");
                return;
            }

            GameObject go = Instantiate(projectileAsset.prefab, projPos, Quaternion.identity);
            go.transform.rotation = Quaternion.FromToRotation(Vector3.up, aimVector);
            Projectile projectile = go.GetComponent<Projectile>();
            projectile.SetAsset(projectileAsset);
            projectile.SetOwner(owner);

            // busy mechanic implementation
            owner.SetBusy(this.delay * this.busyStateDurationPercentage);
        }

        private IEnumerator StopAction(Actor owner, float t)
        {
            if (t > 0)
                yield return new WaitForSeconds(t);

            owner.RemoveState(Actor.State.Busy);
            yield return null;
        }

        public virtual void OnEquip(Actor owner)
        {
            return;
        }

        public virtual void OnEquipServer(Actor owner)
        {
            return;
        }

        public virtual void OnUnEquip(Actor owner)
        {
            return;
        }

        public virtual void OnUnEquipServer(Actor owner)
        {
            return;
        }
    }
}
