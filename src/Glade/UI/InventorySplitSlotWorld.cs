/*
 * Follows the mouse as the part of an inventory slot's stack that is being dragged, and applies
 * the drop when it is released. SetOriginal links it to the source slot and shows it; the source
 * slot's splittedCount is the amount carried, and UpdateCount displays it. DropSplit uses the
 * release position to choose between rearranging the source inventory, moving or swapping into
 * another open inventory, or dropping the items out of a private inventory. Reset then restores
 * the source slot and hides this element.
 */
using Glade.Audio;
using Glade.Items;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Glade.UI {
    public class InventorySplitSlotWorld : MonoBehaviour {
        public TextMeshProUGUI countText, countTextShadow;
        public Image image;

        public RectTransform trans;
        public InventorySlotWorld OriginalSlot;

        private void Awake() {
            trans = gameObject.GetComponent<RectTransform>();
        }

        public override string ToString() {
            return base.ToString();
        }

        void Start() {

        }

        /// <summary>
        /// True while a source slot is linked.
        /// </summary>
        public bool IsActive {
            get {
                return OriginalSlot != null;
            }
        }

        public void DropSplit(Vector2 position) {

            // For a non-interactable source, nothing happens except the reset at the end.
            if (OriginalSlot.inventoryWorld.interactable) {

                InventoryWorld otherInventory = IngameUIManager.Instance.TestDropToOtherInventories(position);
                // The sound plays at the owning actor's position, or at the inventory's tile when
                // there is no actor.
                if (OriginalSlot.inventorySlot.inventory.actor != null) {
                    AudioManager.Instance.PlaySoundByName("inv drop", OriginalSlot.inventorySlot.inventory.actor.Position, 25, 1);
                } else {
                    AudioManager.Instance.PlaySoundByName("inv drop", OriginalSlot.inventorySlot.inventory.tile.GetPosition(), 25, 1);
                }
              

                // is dropped into own editable inventory, use localy
                if (OriginalSlot.inventoryWorld.IsPositionInsideInventory(position)) {
                    int endIndex = OriginalSlot.inventoryWorld.GetGridCellAtPosition(position);

                    // A release outside any cell, or on the source cell itself, changes nothing.
                    if (endIndex < 0 || endIndex== OriginalSlot.inventorySlot.index) {
                        this.Reset();
                        return;
                    }
                    // Use InvenotryClient for a authorative setup
                    if (OriginalSlot.splittedCount == OriginalSlot.inventorySlot.count) {
                        OriginalSlot.inventorySlot.inventory.SwapPlaces(OriginalSlot.inventorySlot.index, endIndex,true);
                    }
                    else {
                        OriginalSlot.inventorySlot.inventory.SplitInventorySlot(OriginalSlot.inventorySlot.index, endIndex, OriginalSlot.splittedCount, true);
                    }
                } else if (otherInventory != null) {
                    Debug.Log("IS INSIDE OTHER INVENTORY");
                    if(otherInventory.interactable) {
                        int endIndex = otherInventory.GetGridCellAtPosition(position);
                        Debug.Log("IS INSIDE OTHER INVENTORY"+ endIndex);
                        // A release on no cell only resets.
                        if (endIndex < 0) {
                            this.Reset();
                            return;
                        }
                        // Use InvenotryClient for a authorative setup
                        if (OriginalSlot.splittedCount == OriginalSlot.inventorySlot.count) {
                            InventorySlot i = otherInventory.inventory.GetSlotByIndex(endIndex);
                            // Swap if other item is present
                            if (!i.isEmpty && (i.itemAsset != OriginalSlot.inventorySlot.itemAsset)) {
                                OriginalSlot.inventorySlot.inventory.SwapItemsBetweenThisAndOtherInventoryClient(OriginalSlot.inventorySlot, i);
                            }
                            else {
                                OriginalSlot.inventorySlot.inventory.MoveItemFromThisToOtherInventoryClient(OriginalSlot.inventorySlot, i);
                            }
                        }
                        else {
                            // Part of a stack is always moved with its count, whatever the target
                            // cell holds.
                            OriginalSlot.inventoryWorld.inventory.MoveItemFromThisToOtherInventoryClient( OriginalSlot.inventorySlot, otherInventory.inventory.GetSlotByIndex(endIndex), OriginalSlot.splittedCount);
                        }
                    }
                }// Is dropped into a private inventory, means just drop
                else if (OriginalSlot.inventoryWorld.inventory.IsPrivate) {
                    OriginalSlot.inventoryWorld.inventory.DropItemFromInventoryClient(OriginalSlot.inventorySlot, OriginalSlot.splittedCount);
                }
            }
            this.Reset();
        }

        public void UpdateCount() {

            if(OriginalSlot.inventorySlot.inventory.actor != null) {
                AudioManager.Instance.PlaySoundByName("inv lift", OriginalSlot.inventorySlot.inventory.actor.Position, 25, 1);
            } else {
                AudioManager.Instance.PlaySoundByName("inv lift", OriginalSlot.inventorySlot.inventory.tile.GetPosition(), 25, 1);
            }
            
            countText.text = OriginalSlot.splittedCount.ToString();
            countTextShadow.text = OriginalSlot.splittedCount.ToString();
        }

        public void Reset() {
            if (OriginalSlot != null) {
                // When the source slot still holds items, its split count returns to 0 and it is
                // shown again; an empty source is left as it is, and only this element is hidden.
                if (!OriginalSlot.inventorySlot.isEmpty) {
                    OriginalSlot.splittedCount = 0;
                    OriginalSlot.UpdateCount();
                    OriginalSlot.Show();
                    OriginalSlot = null;
                }

                gameObject.SetActive(false);
            }
        }

        public void SetOriginal(InventorySlotWorld originalSlot) {
            // Resets first so any previous carry is given back to its slot.
            this.Reset();
            
            OriginalSlot = originalSlot;
            image.sprite = OriginalSlot.inventorySlot.itemAsset.sprite;
            gameObject.SetActive(true);
            // Offsets the element from the cursor by a tenth of the rect's size plus 10 pixels on
            // each axis; a 100 by 50 rect is offset by 20 and 15.
            trans.position = Input.mousePosition + new Vector3(trans.rect.width / 10.0f + 10.0f, trans.rect.height / 10.0f + 10.0f, 0);
        }

        // Update is called once per frame
        void Update() {
            // Stops carrying as soon as the source slot is missing or emptied.
            if (OriginalSlot == null || OriginalSlot.inventorySlot.isEmpty) {
                Reset();
                return;
            }
            trans.position = Input.mousePosition + new Vector3(trans.rect.width/10.0f + 10.0f, trans.rect.height/10.0f + 10.0f, 0);
        }
    }
}
