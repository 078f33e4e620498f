/*
 * Spawns and despawns one tile's NPC on the server according to time-of-day phases. SetTile has to
 * run first, since it supplies the chunk whose registered players the proximity checks read. Each
 * phase change calls Init, which spawns in a spawnDayTime phase or removes an unwatched NPC in a
 * despawnDayTime phase. TrySpawn either instantiates the prefab or starts Respawn, which waits
 * respawnTime and retries, and the respawning flag keeps Init from spawning during that wait.
 */
using System.Collections;
using Glade.Actors.Server;
using Glade.Server;
using UnityEngine;

namespace Glade.Map.Server
{
    public class NpcSpawner : TileWorld
    {
        public GameObject NpcPrefab;
        public bool spawnOnAwake = true;
        public float respawnTime = 60f;
        public int lightAvoidanceRadius = 20;
        public TimeManager.TimeOfDay spawnDayTime;
        public TimeManager.TimeOfDay despawnDayTime;

        protected bool respawning;
        protected GameObject NpcInstance;
        private bool blocked;
        private Coroutine CheckSpawnBlocked = null;
        private bool checkLight = false;
        private ChunkServer chunkServer;

        public bool prioritySpawn = false;

        private void Awake()
        {
            // Without a NetworkManager the spawner only hides its mesh and disables itself,
            // returning before the day-time subscription.
            if(Glade.Server.NetworkManager.Instance == null) //client spawners
            {
                GetComponent<MeshRenderer>().enabled = false;

                enabled = false;

                return;
            }

            // The event is static, so OnDestroy removes this handler again.
            TimeManager.OnDayTimeChange += CheckDayTimeSpawn;
        }

        private void Start()
        {
        }

        /// <summary>
        /// Phases are bit flags and any overlap counts: spawnDayTime Night|Sunset (9) with DayTime
        /// Sunset (8) gives 9 &amp; 8 = 8, so this returns true.
        /// </summary>
        public bool HasState(TimeManager.TimeOfDay dayTime) => (spawnDayTime & dayTime) != 0;

        private bool ContainsState(TimeManager.TimeOfDay states, TimeManager.TimeOfDay state) => (states & state) != 0;

        protected void CheckDayTimeSpawn(TimeManager.TimeOfDay dayTime)
        {
            Init();
        }

        public void Init()
        {
            if (spawnOnAwake && HasState(TimeManager.DayTime) && !IsInstanced() && !respawning)
            {
                TrySpawn();
            }
            else if(IsInstanced() && ContainsState(despawnDayTime, TimeManager.DayTime))
            {
                // In a despawn phase the NPC is removed only when no registered player of the
                // chunk is within 20 units of the tile.
                bool arePlayersInSight = false;

                foreach (var p in chunkServer.registeredPlayers)
                {
                    if (Vector2.Distance(p.Position, tile.worldPosition) < 20)
                    {
                        arePlayersInSight = true;
                        break;
                    }
                }

                if (!arePlayersInSight)
                {
                    NpcInstance.GetComponent<NPC>().Despawn();
                }
            }
        }

        public override void SetTile(Tile tile)
        {
            base.SetTile(tile);

            if(Glade.Server.NetworkManager.Instance != null) //not on client
            {
                // TrySpawn and the despawn check in Init read chunkServer, so they depend on this
                // call having run.
                chunkServer = (ChunkServer)tile.chunk;
                chunkServer.npcSpawners.Add(this);
            }

            checkLight = ((TileNpcSpawnerAsset)tile.tileAsset).BlockedByLight;
        }

        #region Spawning

        /// <summary>
        /// Looks the NPC up in GameManager's list by spawner rather than relying on NpcInstance,
        /// and caches the found object when none is held.
        /// </summary>
        private bool IsInstanced()
        {
            var own = GameManager.Instance.Npcs.Find(n => n.spawner == this);

            if (own == null)
            {
                return false;
            }
            else if(NpcInstance == null)
            {
                NpcInstance = own.gameObject;
            }

            return true;
        }

        protected virtual void Spawn()
        {
            respawning = false;
            var inGameOffset = new Vector3(0.5f, 0.5f, 0f);
            NpcInstance = Instantiate(NpcPrefab, transform.position + inGameOffset, Quaternion.identity);

            NPC npcOnInstance = NpcInstance.GetComponent<NPC>();
            // A kill reaches OnDespawn, which starts the respawn timer.
            npcOnInstance.OnKill += OnDespawn;
            npcOnInstance.SetSpawner(this);
            npcOnInstance.Setup(tile);

            // Stops coroutines still running on this component, such as a pending Respawn.
            StopAllCoroutines();
        }

        public void OnDespawn(IDamageable damageable)
        {
            StartCoroutine(Respawn());
        }

        private void OnDestroy()
        {
            if(NpcInstance != null)
            {
                NPC npc = NpcInstance.GetComponent<NPC>();
                if(npc != null)
                {
                    npc.OnKill -= OnDespawn;
                }
            }

            TimeManager.OnDayTimeChange -= CheckDayTimeSpawn;

            StopAllCoroutines();
        }

        protected virtual void TrySpawn()
        {
            blocked = false;

            // Checks run in order, each only while still unblocked: a registered player within 20
            // units, a wall in the blocking mask, then, for light-blocked spawner assets, the
            // light check within lightAvoidanceRadius.
            foreach (var p in chunkServer.registeredPlayers)
            {
                if (Vector2.Distance(p.Position, tile.worldPosition) < 20)
                {
                    blocked = true;
                    break;
                }
            }

            if (!blocked)
            {
                blocked = this.tile.chunk.blockingMask[tile.x, tile.y].HasState(BlockingMaskTile.BlockedState.Wall);
            }

            if (!blocked && checkLight)
            {
                blocked = ((MapDataServer)tile.chunk.map).LightCheckPosition(tile.worldPosition, lightAvoidanceRadius);
            }

            // prioritySpawn ignores every block; otherwise a blocked spawn retries after
            // respawnTime, repeating while blocked in a spawn phase.
            if (!blocked || prioritySpawn)
            {
                Spawn();
            }
            else
            {
                StartCoroutine(Respawn());
            }
        }

        protected IEnumerator Respawn()
        {
            // Priority spawners get no timed retry, so after a kill they come back only through
            // Init on a later phase change.
            if(prioritySpawn)
            {
                yield break;
            }

            respawning = true;

            yield return new WaitForSeconds(respawnTime);

            // Outside the spawn phases the next phase change spawns it (Init).
            respawning = false;
            if (!prioritySpawn && HasState(TimeManager.DayTime))
            {
                TrySpawn();
            }

            yield return null;
        }

        #endregion
    }
}
