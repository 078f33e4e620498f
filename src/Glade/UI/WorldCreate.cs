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
        /// The seed text must be a whole number; it becomes the folder name as the number reads
        /// back, and other text creates no world. An existing world.meta is never overwritten.
        /// </summary>
        public void Create()
        {
            string name = inputName.text;
            if (!int.TryParse(inputSeed.text, out int seedNumber)) { return; }
            string seed = seedNumber.ToString();

            if(string.IsNullOrWhiteSpace(name))
            {
                name = "World " + seed;
            }

            var mapPath = Path.Combine(Application.persistentDataPath, "map", seed);
            Directory.CreateDirectory(mapPath);

            string json = JsonUtility.ToJson(new WorldMeta()
            {
                name = name,
                seed = seedNumber
            });

            string metaPath = Path.Combine(mapPath, "world.meta");

            if(!File.Exists(metaPath))
            {
                File.WriteAllText(metaPath, json);
            }
        }
    }
}
