/*
 * Shows an Inventory as a grid of slot backgrounds, with one item view laid over each filled slot,
 * and keeps the grid in step with the inventory's events. SetInventory builds one background per
 * slot, then creates item views through AddItem, which finds each view's parent by slot index
 * among the backgrounds. After that, the event handlers add, update, reparent or destroy views,
 * and itemUiDict maps each slot to its view. ResetInventory unsubscribes the item events and
 * destroys what was built. Start must run before GetGridCellAtPosition, because that method reads
 * gridTransform.
 */
using System.Collections.Generic;
using Glade.Items;
using UnityEngine;
using UnityEngine.UI;
using static Glade.UI.IngameUIManager;

namespace Glade.UI
{
    public class InventoryWorld : MonoBehaviour
    {
        public static InventoryWorld Instance;
        public Inventory inventory;
        public Canvas canvas;
        public GridLayoutGroup gridLayout;
        RectTransform gridTransform;
        public Transform InventoryGridUI;
        public Transform draggingParent;
        public RectTransform InventoryRect;
        public Canvas scaledCanvas;
        /// <summary>
        /// Holds one entry per non-empty slot that has a view; slots with no item have no key.
        /// </summary>
        public Dictionary<InventorySlot, InventorySlotWorld> itemUiDict;
        public GameObject SlotPrefab;
        public GameObject ItemPrefab;
        public List<Image> SlotBackgrounds;

        /// <summary>
        /// Set to false by Ping and back to true by Pong, in the gap between the inventory's update
        /// request and its applied update.
        /// </summary>
        [HideInInspector]
        public bool interactable = true;

        public void Start()
        {
            gridTransform = gridLayout.GetComponent<RectTransform>();

            IngameUIManager.Instance.OnUIStateChanged.AddListener(SetVisibleState);
        }
        /// <summary>
        /// Destroys the item views before the backgrounds, then empties both collections so a later
        /// SetInventory starts from an empty grid.
        /// </summary>
        public virtual void ResetInventory()
        {
            if (inventory != null)
            {
                inventory.OnItemCountChanged.RemoveListener(OnItemCountChanged);
                inventory.OnItemRemoved.RemoveListener(OnItemRemoved);
                inventory.OnItemIndexChanged.RemoveListener(OnItemIndexChanged);
                inventory.OnItemPickedUp.RemoveListener(OnItemPickedUp);

                if (itemUiDict == null)
                {
                    return;
                }

                foreach (KeyValuePair<InventorySlot, InventorySlotWorld> item in itemUiDict)
                {
                    if (item.Value.gameObject != null)
                    {
                        Destroy(item.Value.gameObject);
                    }
                }
                foreach (Image slotBackGround in SlotBackgrounds)
                {
                    if (slotBackGround.gameObject != null)
                    {
                        Destroy(slotBackGround.gameObject);
                    }
                }

                SlotBackgrounds.Clear();
                itemUiDict.Clear();
            }
            inventory = null;
            interactable = true;
        }
        public virtual void SetInventory(Inventory p_inventory)
        {
            // Returning here for the same inventory stops duplicate listeners and backgrounds; a
            // different inventory is built on top of whatever exists, so ResetInventory has to run
            // first to clear the old grid.
            if (inventory != null && inventory == p_inventory)
            {
                return;
            }

            interactable = true;

            if (itemUiDict == null)
            {
                itemUiDict = new Dictionary<InventorySlot, InventorySlotWorld>();
            }
            if (SlotBackgrounds == null)
            {
                SlotBackgrounds = new List<Image>();
            }
            inventory = p_inventory;
            // A fixed column count equal to the inventory width makes the layout wrap after every
            // width cells; for example, 12 slots with width 4 give 3 rows.
            gridLayout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            gridLayout.constraintCount = inventory.width;

            for (int i = 0; i < inventory.inventorySlots.Length; i++)
            {
                // Background i is created in the same pass as slot i, so GetParentForIndex can
                // look up a view's parent by slot index.
                var slotBackground = Instantiate(SlotPrefab, InventoryGridUI).GetComponent<Image>();
                SlotBackgrounds.Add(slotBackground);
                if (!inventory.inventorySlots[i].isEmpty)
                {
                    AddItem(inventory.inventorySlots[i]);
                    Debug.Log("Added Item " + inventory.inventorySlots[i].itemAsset.type.ToString());
                }
            }
            inventory.OnItemCountChanged.AddListener(OnItemCountChanged);
            inventory.OnItemRemoved.AddListener(OnItemRemoved);
            inventory.OnItemIndexChanged.AddListener(OnItemIndexChanged);
            inventory.OnItemPickedUp.AddListener(OnItemPickedUp);

            inventory.OnUpdateRequested.AddListener(Ping);
            inventory.OnUpdateApplied.AddListener(Pong);
            // Rebuilding now places the backgrounds in this frame, so reparented items and hit
            // tests see the final cell positions.
            LayoutRebuilder.ForceRebuildLayoutImmediate(InventoryRect);
        }
        protected void AddItem(InventorySlot inventorySlot)
        {
            var inventorySlotWorld = Instantiate(ItemPrefab, GetParentForIndex(inventorySlot.index)).GetComponent<InventorySlotWorld>();
            inventorySlotWorld.inventorySlot = inventorySlot;
            inventorySlotWorld.inventoryWorld = this;
            inventorySlotWorld.Init();
            // Add throws if the slot already has a view, so a slot must be removed before it is
            // picked up again.
            itemUiDict.Add(inventorySlot, inventorySlotWorld);
        }

        public virtual void SetVisibleState(InventoryState state)
        {
            // Any other state leaves the canvas as it was.
            if (state == InventoryState.Inventory)
            {
                canvas.enabled = true;
            }
            if (state == InventoryState.Closed)
            {
                canvas.enabled = false;
            }
        }
        public virtual int GetGridCellAtPosition(Vector2 position)
        {
            Vector3[] corners = new Vector3[4];
            gridTransform.GetWorldCorners(corners);
            // GetWorldCorners returns the bottom-left corner first and the top-left second, so the
            // offset is taken from the top-left; flipping y makes rows count downward.
            Vector2 gridRelativePosition = position - (Vector2)corners[1];
            gridRelativePosition.y *= -1;

            // Each step is one cell plus its spacing, scaled by the canvas; with a cell of 100,
            // spacing of 10 and a scale of 1, an offset of 230 gives floor(230 / 110) = column 2.
            int col = Mathf.FloorToInt(gridRelativePosition.x / ((gridLayout.cellSize.x + gridLayout.spacing.x) * scaledCanvas.scaleFactor));
            int row = Mathf.FloorToInt(gridRelativePosition.y / ((gridLayout.cellSize.y + gridLayout.spacing.y) * scaledCanvas.scaleFactor));
            Debug.Log(gridRelativePosition + "     " + col + "      " + row);

            // Points left of or above the grid give negative values, and points past its edge give
            // values beyond width or height; both return -1.
            if (col < 0 || col > (inventory.width - 1) || row < 0 || row > (inventory.height - 1))
            {
                return -1;
            }
            return inventory.InventorySpotToTransformChildIndex(col, row);
        }
        public bool IsPositionInsideInventory(Vector2 position)
        {
            return RectTransformUtility.RectangleContainsScreenPoint(InventoryRect, position);
        }

        protected void OnItemCountChanged(InventorySlot item)
        {
            // A slot with no view throws KeyNotFoundException here, and the same holds in
            // OnItemRemoved.
            itemUiDict[item].UpdateCount();
        }

        protected void OnItemPickedUp(InventorySlot item)
        {
            AddItem(item);
        }

        protected void OnItemRemoved(InventorySlot item)
        {
            Destroy(itemUiDict[item].gameObject);
            itemUiDict.Remove(item);
        }

        protected void OnItemIndexChanged(InventorySlot item)
        {
            // Empty slots have no view in the dictionary, so they are skipped.
            if (!item.isEmpty)
            {
                itemUiDict[item].Reparent();
            }
        }
        public virtual Transform GetParentForIndex(int index)
        {
            return SlotBackgrounds[index].transform;
        }

        void Ping()
        {
            interactable = false;
        }
        void Pong()
        {
            interactable = true;
        }

        /// <summary>
        /// Moves every existing view back onto its current slot background.
        /// </summary>
        public void RecenterAllItems()
        {
            foreach (KeyValuePair<InventorySlot, InventorySlotWorld> item in itemUiDict)
            {
                if (item.Value.gameObject != null)
                {
                    item.Value.Reparent();
                }
            }
        }
    }
}
