/*
 * Data asset describing one projectile type, created from the editor's asset menu. Projectiles
 * read speed, duration, knockBack and knockBackAmount from it. OnAwake, OnUpdate and OnCollision
 * run their event lists in order, passing this asset to each event.
 */
using Glade.Audio;
using System.Collections.Generic;
using UnityEngine;

namespace Glade.Projectiles
{
    [CreateAssetMenu(fileName = "New Projectile", menuName = "Glade/Projectile", order = 1)]
    public class ProjectileAsset : ScriptableObject
    {
        public DamageType damageType;
        public float speed;
        public float duration;
        public float delay;
        public int damageMin;
        public int damageMax;
        public GameObject prefab;
        public AudioAsset sfx;
        public List<ProjectileEvent> AwakeEvents;
        public List<ProjectileEvent> UpdateEvents;
        public List<ProjectileEvent> CollisionEvents;
        public MaterialTier materialTier;
        /// <summary>
        /// knockBackAmount is the push distance, used only when knockBack is set.
        /// </summary>
        public bool knockBack;
        public float knockBackAmount;

        public void OnAwake()
        {
            foreach (ProjectileEvent evt in AwakeEvents)
            {
                evt.Invoke(this);
            }
        }
        public void OnUpdate()
        {
            foreach (ProjectileEvent evt in UpdateEvents)
            {
                evt.Invoke(this);
            }
        }
        public void OnCollision()
        {
            foreach (ProjectileEvent evt in CollisionEvents)
            {
                evt.Invoke(this);
            }
        }
    }
}
