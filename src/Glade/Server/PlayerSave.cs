/*
 * Stores one player's persistent state as JSON produced by JsonUtility, in a file named after the
 * player's puid plus ".dat" inside a folder. The setters write the file right after each change.
 * The static PlayerSavePath sets the folder for both writing and loading, and JsonUtility leaves
 * static fields out of the JSON.
 */
using System;
using System.IO;
using Neo.Logging;
using UnityEngine;

namespace Glade.Server
{
    [Serializable]
    public class PlayerSave
    {
        public string puid; // Player Unique ID
        public Vector2 spawnPoint;
        public Vector2 position;
        public static string PlayerSavePath;

        public short health = 100;

        private string ToJson()
        {
            return JsonUtility.ToJson(this);
        }

        public void SetSpawnPoint(Vector2 spawnPoint)
        {
            this.spawnPoint = spawnPoint;
            Save();
        }

        public void SetPosition(Vector2 position)
        {
            this.position = position;
            Save();
        }

        private void Save()
        {
            // Creating the folder first lets the very first save of a new player succeed.
            if (!Directory.Exists(PlayerSavePath))
            {
                Directory.CreateDirectory(PlayerSavePath);
            }

            SaveToFile(PlayerSavePath);
        }

        public void SaveToFile(string folderPath)
        {
            // The file name comes from the puid alone, so two saves with the same puid share one
            // file.
            string fileName = puid + ".dat";
            string path = Path.Combine(folderPath, fileName);

            if (File.Exists(path))
            {
                File.Delete(path);
            }

            File.WriteAllText(path, ToJson());
            Neo.Logging.Logger.Info($"Saved {path} to disk.");
        }

        public static PlayerSave LoadPlayerFromFile(string puid, string folderPath)
        {
            string fileName = puid + ".dat";
            string path = Path.Combine(folderPath, fileName);

            if (File.Exists(path))
            {
                var jsonString = File.ReadAllText(path);
                return JsonUtility.FromJson<PlayerSave>(jsonString);
            }

            // A null result tells GameManager to create a fresh save.
            return null;
        }
    }
}
