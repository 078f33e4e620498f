using System;
using System.Collections.Generic;
using UnityEngine;

namespace Glade
{
    /// <summary>
    /// Scene singleton that hands out shared prefabs (effects, world items) by type.
    /// </summary>
    public class PrefabManager : MonoBehaviour
    {
        /// <summary>
        /// Serialized by value in TileAsset.deathFX, so members keep their order.
        /// </summary>
        public enum PrefabType
        {
            Null,
            TilePoof,
            ItemWorld,
            DamageIndicator,
            AggroIndicator,
            NewRecipeFX,
        }

        [Serializable]
        public class PrefabEntry
        {
            public PrefabType type;
            public GameObject prefab;
        }

        public static PrefabManager Instance;
        public List<PrefabEntry> prefabs = new List<PrefabEntry>();

        void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Null when no prefab of that type is set.
        /// </summary>
        public static GameObject GetPrefabByType(PrefabType type)
        {
            PrefabEntry entry = Instance.prefabs.Find(p => p.type == type);
            return entry == null ? null : entry.prefab;
        }
    }
}
