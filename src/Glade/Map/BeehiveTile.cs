/*
 * Beehive tile component that exposes an aggro bee prefab and a time setting to the editor, with a
 * private aggro timer that starts at zero.
 */
using UnityEngine;

namespace Glade.Map
{
    using UnityEngine;
    using Neo.Networking;

    using Logging = Neo.Logging.Logger;
    using Physics = UnityEngine.Physics2D;
    using Glade.Actors;


public class BeehiveTile : TileWorld
    {
        public GameObject AggroBees;
        public float aggroBeesTime;
        private float beesAggroTime = 0.0f;

        public override void SetTile(Tile tile)
        {  

        }



        public void triggerBees(float damage)
        {
        }

        void Update()
        {
        }
    }
} // namespace Glade.Map
