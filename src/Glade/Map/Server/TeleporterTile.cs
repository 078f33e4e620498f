/*
 * Moves players between the world and a dungeon when they enter this tile's trigger. Outside a
 * dungeon it loads the map named by MapName, places the player one unit below its entrance, adds
 * them to the map's player list and records this tile as the map's exit point. Inside a dungeon it
 * removes them from that list and returns them beside the recorded exit point.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Glade.Map.Server
{
    public class TeleporterTile : TileWorld
    {
        public string MapName = "";

        void Update()
        {

        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            Actors.Server.Player player = collision.gameObject.GetComponent<Actors.Server.Player>();

            if (player == null)
                return;

            Debug.Log("Teleporter Trigger by Player with guid " + player.guid);

            if (!player.IsInDungeon)
            {
                MapMeta map = MapManager.Instance.LoadDungeon(MapName);
                
                if(map == null)
                {
                    Debug.LogError("Could not load MapMeta for " + MapName);
                    return;
                }

                player.NotifyClientTeleport(map);

                Vector2 pos = map.GetEntranceWorldPosition();
                Vector2 offset = new Vector2(0, -1);

                player.Teleport(pos + offset);

                if (map.players == null) map.players = new List<Actors.Server.Player>();

                map.players.Add(player);

                // Each entry overwrites ExitPoint, so leaving returns players near whichever
                // teleporter most recently sent someone into this map.
                map.ExitPoint = tile.worldPosition;

                Debug.LogWarning("Exit Point: " + map.ExitPoint);
            }
            else
            {
                MapMeta map = player.currentDungeon;
                map.players.Remove(player);
                player.NotifyClientTeleport(null);

                Vector2 pos = map.ExitPoint;
                Vector2 offset = new Vector2(1.5f, -0.6f);
                Debug.LogWarning("Exit Point: " + map.ExitPoint);
                player.Teleport(pos + offset);
            }
        }
    }
}
