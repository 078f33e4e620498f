/*
 * An Actor that does nothing: its empty Awake, Update and FixedUpdate skip all base setup,
 * movement and timers.
 */
using Glade.Items;
using UnityEngine;

namespace Glade.Actors {
    public class MenuActor : Actor
    {
        protected override void Awake() {
        }

        protected override void FixedUpdate() {
        }
      
        private void Start() {
          
          
        }

        protected override void Update() {
        }
      
    }
}
