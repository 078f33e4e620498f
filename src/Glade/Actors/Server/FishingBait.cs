using UnityEngine;

namespace Glade.Actors.Server
{
    /// <summary>
    /// Holds the actor that owns this bait.
    /// </summary>
    public class FishingBait : MonoBehaviour
    {
        Glade.Actors.Actor owner;
        public void SetOwner(Glade.Actors.Actor owner)
        {
            this.owner = owner;
        }
        public void FishBite()
        {
            
        }

        public void PlayerHit()
        {

        }
    }
}
