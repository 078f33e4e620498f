using System.IO;
using Glade.Map;
using Glade.Map.Client;
using TMPro;
using UnityEngine;

namespace Glade.UI
{
    public class WorldCreate : MonoBehaviour
    {
        public TMP_InputField inputName;
        public TMP_InputField inputSeed;

        /// <summary>
        /// A fresh seed is proposed each time the panel is shown, and the default name placeholder
        /// is built from it.
        /// </summary>
        void OnEnable()
        {
            int seed = MapManager.CreateSeed();
            inputName.placeholder.GetComponent<TMP_Text>().SetText("World " + seed);
            inputSeed.SetTextWithoutNotify(seed.ToString());
        }

        /// <summary>
        /// The seed text becomes the folder name and is parsed as an int, so non-numeric input
        /// throws after the folder has already been created. An existing world.meta is never
        /// overwritten.
        /// </summary>
        public void Create()
        {
            string name = inputName.text;
            string seed = inputSeed.text;

            if(string.IsNullOrWhiteSpace(name))
            {
                name = "World " + seed;
            }

            var mapPath = Path.Combine(Application.persistentDataPath, "map", seed);
            Directory.CreateDirectory(mapPath);

            string json = JsonUtility.ToJson(new WorldMeta()
            {
                name = name,
                seed = int.Parse(seed)
            });

            string metaPath = Path.Combine(mapPath, "world.meta");

            if(!File.Exists(metaPath))
            {
                File.WriteAllText(metaPath, json);
            }
        }
    }
}
