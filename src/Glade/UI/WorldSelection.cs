/*
 * World list for the title menu, rebuilt each time the object is enabled and torn down when it is
 * disabled. Worlds are read from folders under persistentDataPath/map whose names parse as
 * integers. Each folder's seed, and the name from its world.meta, fill a WorldSlot linked back to
 * the menu, and the remaining slots get the empty prefab.
 */
using System.IO;
using System.Linq;
using Glade.Map;
using TMPro;
using UnityEngine;

namespace Glade.UI
{
    public class WorldSelection : MonoBehaviour
    {
        public UIElementTitle menu;
        public Transform SlotContainer;
        public GameObject SlotEmpty;
        public GameObject SlotCharacter;
        public GameObject SlotDisabled;
        public GameObject CreateButton;

        /// <summary>
        /// Number of slots shown; with 4 slots and 2 worlds, slots 0 and 1 hold worlds and slots 2
        /// and 3 are empty.
        /// </summary>
        public int slotCount = 4;
        GameObject[] slots;

        void OnEnable()
        {
            Reset();
            CreateSlots();
        }

        void OnDisable()
        {
            // Destroys the slotCount slots built by CreateSlots.
            for(int i = 0; i < slotCount; i++)
            {
                Destroy(slots[i]);
            }
        }

        /// <summary>
        /// Hides every child already in the container and shows the create button again before new
        /// slots are added.
        /// </summary>
        void Reset()
        {
            int count = SlotContainer.childCount;
            for(int i = 0; i < count; i++)
            {
                SlotContainer.GetChild(i).gameObject.SetActive(false);
            }
            CreateButton.SetActive(true);
        }

        void CreateSlots()
        {
            string mapPath = Path.Combine(Application.persistentDataPath, "map");

            // The map folder is created on first use, so the directory listing does not fail on a
            // missing path.
            if(!Directory.Exists(mapPath))
            {
                Directory.CreateDirectory(mapPath);
            }

            // Only folders named by a seed are worlds.
            string[] worldDirs = Directory.GetDirectories(mapPath, "*", SearchOption.TopDirectoryOnly).Where(dir => int.TryParse(Path.GetFileNameWithoutExtension(dir), out _)).ToArray();

            int worldCount = worldDirs.Length;

            slots = new GameObject[slotCount];

            for(int i = 0; i < slotCount; i++)
            {
                GameObject prefab = SlotCharacter;
                bool disabled = false;
                // Indices past the world count get the empty prefab and no WorldSlot setup; worlds
                // beyond slotCount are not listed.
                if(i >= worldCount)
                {
                    disabled = true;
                    prefab = SlotEmpty;
                }

                GameObject slotGameObject = Instantiate(prefab, SlotContainer);
                slots[i] = slotGameObject;
                    
                if(!disabled)
                {
                    string worldPath = worldDirs[i];
                    // The folder name is the seed.
                    string seedStr = Path.GetFileNameWithoutExtension(worldPath);
                    WorldSlot slot = slotGameObject.GetComponent<WorldSlot>();
                    slot.SetMenu(menu);
                    slot.SetIndex(i);
                    slot.SetSeed(int.Parse(seedStr));

                    string metaPath = Path.Combine(worldPath, "world.meta");
                    
                    if(File.Exists(metaPath))
                    {
                        // An existing meta file supplies the display name; without one, the seed
                        // itself is shown.
                        WorldMeta worldMeta = JsonUtility.FromJson<WorldMeta>(File.ReadAllText(metaPath));
                        slot.SetName(worldMeta.name);
                    }
                    else
                    {
                        Debug.LogWarning("WorldSelection::CreateSlots: Could not find meta file " + metaPath);
                        slot.SetName(seedStr);
                    }
                }
            }
            // When every slot holds a world, the create button is hidden.
            if(worldCount >= slotCount)
            {
                CreateButton.SetActive(false);
            }
        }


    }
}
