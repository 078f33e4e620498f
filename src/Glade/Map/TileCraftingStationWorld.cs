/*
 * Crafting station tile that acts only on the local client. Using it unlocks the recipes tied to
 * the tile's first loot entry, shows the station's recipes and opens the inventory panel. Stopping
 * clears the recipes again. The interacting actor is remembered so that only that actor's stop
 * call resets the UI.
 */
using System;
using UnityEngine;

using Glade.Map;
using Neo.Networking;
using Neo.Logging;
using Glade;
using Glade.Client;
using Glade.Actors;
using Glade.Actors.Client;
using Glade.Actors.Server;
using Glade.Map.Server;
using Glade.Items;
using Glade.Server;
using Glade.UI;

using Physics=UnityEngine.Physics2D;

namespace Glade.Map
{
        public class TileCraftingStationWorld : TileResourceWorld, IInteractable
        {
            public TileCraftingStationAsset asset;
            /// <summary>
            /// The local player while the station is open, otherwise null.
            /// </summary>
            private Actor interactingActor;
            
           public virtual void SetAsset(TileCraftingStationAsset asset)
            {
                this.asset = asset;
            }
           public void Interact(Actor actor, bool packetInduced)
            {

                if (actor == Glade.Client.GameManager.Instance.player)// only local player
                {
                    interactingActor = actor;
                    // Reads the first entry of the tile asset's loot table, so that table needs at
                    // least one entry.
                    Glade.Client.GameManager.Instance.player.UnlockRecipes(tile.tileAsset.lootTable[0].collectable.unlockedRecipesOnPickup);
                    IngameUIManager.Instance.SetCurrentRecipes(asset.recipes);
                    IngameUIManager.Instance.OpenInventory();

                }
            }

            public void StopInteract(Actor actor, bool packetInduced)
            {
                // Only the interacting local player's stop call clears the recipes.
                if(interactingActor != null && actor == interactingActor)
                {
                    IngameUIManager.Instance.SetCurrentRecipes(null);
                    interactingActor = null;
                }
                
            }

            
            public bool NeedsStopInteract()
            {
                // Returns true, marking the station as one that expects a stop call, which is
                // where the recipe list gets cleared.
                return true;
            }

            public global::InteractionType GetInteractionType()
            {
                return global::InteractionType.UI;
            }

            public float MinDistance()
            {
                return 3f;
            }

            public Vector2 GetPosition()
            {
                return transform.position;
            }

            public bool Destroyed()
            {
                return this.Equals(null);
            }
        }
} // namespace Glade.Map
