/*
 * Event asset run by ProjectileAsset's lists; Invoke performs no action.
 */
using UnityEngine;
using Glade.Map;

namespace Glade.Projectiles
{
    public class ProjectileEvent : ScriptableObject
    {
        public void Invoke(ProjectileAsset asset)
        {

        }
    }
}
