/*
 * Shows one inventory slot's item as a draggable UI element, with its sprite, its stack count and
 * a hover tooltip, and turns pointer input into inventory operations. OnBeginDrag lifts the
 * element under the world's dragging parent, OnDrag makes it follow the pointer, and OnEndDrag
 * picks the target from the release position: another cell of this grid, a cell of another open
 * inventory (including equipment), or the ground. When a drop is rejected, Reparent snaps the
 * element back into its own cell. Right-clicks move items one at a time into a split slot, tracked
 * by splittedCount, and a quick second left-click transfers or quick-uses the item. Init must run
 * after inventorySlot and the UI references are assigned.
 */
using System;
using Glade.Audio;
using Glade.Client;
using Glade.Items;
using Glade.Items.Armor;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Glade.UI
{
    public class InventorySlotWorld : MonoBehaviour,
        IBeginDragHandler,
        IDragHandler,
        IEndDragHandler,
        IPointerClickHandler,
        IPointerEnterHandler,
        IPointerExitHandler
    {
        public Transform counter;
        public TextMeshProUGUI countText;
        public TextMeshProUGUI countTextShadow;
        public InventorySlot inventorySlot;
        public InventoryWorld inventoryWorld { get; set; }
        public Image image;
        InventorySplitSlotWorld splittedInventorySlot;
        /// <summary>
        /// Number of this slot's items moved to the split slot; the displayed count is the slot
        /// count minus this value.
        /// </summary>
        public int splittedCount { get; set; }

        RectTransform trans;
        bool isDragged;
        float lastClickTimestamp;
        /// <summary>
        /// Seconds allowed between two left clicks for them to count as a double-click.
        /// </summary>
        float doubleClickMaxTimeDelta = 0.5f;
        GameObject tooltip;
        Transform tooltipPanel;
        PointerEventData pointerData;


        void Awake()
        {
            // Cached for drag positioning; Reparent fetches it again if it is still null.
            trans = GetComponent<RectTransform>();
        }

        public void Init()
        {
            image.sprite = inventorySlot.itemAsset.sprite;

            // add count text to inventory item slot
            var count = inventorySlot.count;

            // Items whose maxStacks is exactly 1 hide the whole counter; any other value shows the
            // count, e.g. maxStacks 20 with count 5 shows "5".
            if (inventorySlot.itemAsset.maxStacks != 1)
            {
                countText.text = count.ToString();
                countTextShadow.text = count.ToString();
            }
            else
            {
                counter.gameObject.SetActive(false);
            }
        }

        public virtual void UpdateCount()
        {
            // Once every item has been split off, the element is hidden, but the text is still
            // set. For example, count 3 with splittedCount 3 hides the element and writes "0".
            if (inventorySlot.count <= splittedCount)
            {
                Hide();
            }

            countText.text = (inventorySlot.count - splittedCount).ToString();
            countTextShadow.text = (inventorySlot.count - splittedCount).ToString();
        }

        private void Hide()
        {
            gameObject.SetActive(false);
            // Hiding also removes any open tooltip so it is not left over the deactivated slot.
            DestroyTooltip();
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!inventoryWorld.interactable) return;
            trans.position = eventData.position;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (!inventoryWorld.interactable) return;

            // Clearing the timestamp keeps a click right after a drag from completing a
            // double-click.
            lastClickTimestamp = 0;

            // Sounds are placed at the owning actor's position, or at the tile's position for
            // inventories without an actor; the two sound helpers below use the same rule.
            if (inventorySlot.inventory.actor != null)
            {
                AudioManager.Instance.PlaySoundByName("inv lift", inventorySlot.inventory.actor.Position, 25f, 1f);
            }
            else
            {
                AudioManager.Instance.PlaySoundByName("inv lift", inventorySlot.inventory.tile.GetPosition(), 25f, 1f);
            }
            // The element leaves its grid cell while dragged so it can move freely; Reparent puts
            // it back.
            transform.SetParent(inventoryWorld.draggingParent);
            isDragged = true;
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (!inventoryWorld.interactable) return;

            // isDragged is only set by an OnBeginDrag that passed the interactable check, so drags
            // that began otherwise are ignored here.
            if (!isDragged) return;

            isDragged = false;

            // Queried up front but only used when the drop lands outside this inventory.
            var otherInventoryWorld = IngameUIManager.Instance.TestDropToOtherInventories(eventData.position);

            // drop to this inventory
            if (inventoryWorld.IsPositionInsideInventory(eventData.position))
            {
                var index = inventoryWorld.GetGridCellAtPosition(eventData.position);
                // A negative index means no cell under the pointer; the slot's own index means it
                // was dropped where it started, so both just snap back.
                if (index >= 0 && index != inventorySlot.index)
                {
                    try
                    {
                        // A rejected swap surfaces as InvalidOperationException, which is handled
                        // by snapping back with the forbidden sound.
                        inventorySlot.inventory.SwapPlaces(inventorySlot.index, index, true);
                    }
                    catch (InvalidOperationException)
                    {
                        Reparent();
                        playForbiddenSound();
                        return;
                    }
                    playDropSound();
                }
                else
                {
                    Reparent();
                }
            }
            // drop to other inventory
            else if (otherInventoryWorld != null)
            {
                // The element leaves this grid, so the tooltip is removed before the transfer.
                DestroyTooltip();
                if (otherInventoryWorld.interactable)
                {
                    try
                    {
                        int index = otherInventoryWorld.GetGridCellAtPosition(eventData.position);
                        if (index >= 0)
                        {
                            var otherSlot = otherInventoryWorld.inventory.GetSlotByIndex(index);
                            // is this an equipment field?
                            if (otherSlot.inventory is InventoryEquipment)
                            {
                                var itemAsset = inventorySlot.itemAsset;
                                if (!(itemAsset is ArmorItemAsset))
                                {
                                    Reparent();
                                    playForbiddenSound();
                                    return;
                                }
                                var armorAsset = (ArmorItemAsset)itemAsset;
                                otherSlot = ((InventoryEquipment)otherInventoryWorld.inventory).GetSlotOfArmorType(armorAsset.armorSlot);
                            }
                            // An occupied slot holding a different item asset triggers a swap; an
                            // empty slot or the same asset goes through a move.
                            if (!otherSlot.isEmpty && otherSlot.itemAsset != inventorySlot.itemAsset)
                            {
                                inventoryWorld.inventory.SwapItemsBetweenThisAndOtherInventoryClient(inventorySlot, otherSlot);
                            }
                            else
                            {
                                inventoryWorld.inventory.MoveItemFromThisToOtherInventoryClient(inventorySlot, otherSlot);
                            }
                        }
                        else
                        {
                            Reparent();
                        }
                        playDropSound();
                    }
                    catch (InvalidOperationException)
                    {
                        Reparent();
                        playForbiddenSound();
                    }
                }
                else
                {
                    Reparent();
                }

            }
            // drop to the ground
            else
            {
                DestroyTooltip();

                // Dropping to the ground is only allowed from inventories whose IsPrivate is true,
                // and it drops the slot's whole count.
                if (this.inventoryWorld.inventory.IsPrivate)
                {
                    inventoryWorld.inventory.DropItemFromInventoryClient(inventorySlot, inventorySlot.count);
                }
                else
                {
                    playForbiddenSound();
                    Reparent();
                }
                
            }
        }

        public virtual void Reparent()
        {
            isDragged = false;
            // Setting both offsets to zero makes the rect's edges match its anchors inside the
            // cell returned for the slot's index.
            transform.SetParent(inventoryWorld.GetParentForIndex(inventorySlot.index));
            transform.localPosition = Vector3.zero;
            // Reparent can run before Awake has cached the RectTransform, so it is fetched here if
            // missing.
            if (trans == null)
            {
                trans = GetComponent<RectTransform>();
            }
            trans.anchoredPosition = Vector2.zero;
            trans.offsetMax = Vector2.zero;
            trans.offsetMin = Vector2.zero;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!isDragged && eventData.button == PointerEventData.InputButton.Right)
            {
                // The split slot is requested from IngameUIManager only when a new split begins.
                if (splittedCount == 0)
                {
                    splittedInventorySlot = IngameUIManager.Instance.GetSplitInventorySlot(this);
                }
                // Each right-click moves one more item. With count 3, the first three clicks give
                // splittedCount 1, 2 and 3 and display 2, 1 and 0 (hidden); the fourth click
                // resets to 0.
                if (splittedCount < inventorySlot.count)
                {
                    splittedCount++;
                    UpdateCount();

                    splittedInventorySlot.UpdateCount();
                }
                else
                {                    
                    splittedCount = 0;
                    UpdateCount();

                    // After resetting, this object is set as the drag target and the
                    // initializePotentialDrag handlers run on it before the split slot is reset.
                    eventData.pointerDrag = gameObject;
                    ExecuteEvents.Execute(gameObject, eventData, ExecuteEvents.initializePotentialDrag);
                    splittedInventorySlot.Reset();
                }
            }
            else if (!isDragged && eventData.button == PointerEventData.InputButton.Left)
            {
                // A second left click within doubleClickMaxTimeDelta of the stored time counts as
                // a double-click; otherwise the time is stored as the first click.
                if (Time.time - lastClickTimestamp < doubleClickMaxTimeDelta)
                {
                    // In the player's own inventory, a double-click moves the item to the open
                    // external inventory, or quick-uses it if none is open; in any other inventory
                    // it moves the item to the player's inventory.
                    if (inventorySlot.inventory.actor == GameManager.Instance.player)
                    {
                        if (IngameUIManager.Instance.state == IngameUIManager.InventoryState.ExternalInventory)
                        {
                            if (!inventoryWorld.inventory.MoveItemFromThisToOtherInventoryClient(inventorySlot, IngameUIManager.Instance.ExternalInventory.inventory))
                            {
                                playForbiddenSound();
                            }
                            else
                            {
                                playDropSound();
                            }
                        }
                        else
                        {
                            GameManager.Instance.player.QuickUseInventorySlot(inventorySlot);
                        }
                    }
                    else
                    {
                        if (!inventoryWorld.inventory.MoveItemFromThisToOtherInventoryClient(inventorySlot, GameManager.Instance.player.inventory))
                        {
                            playForbiddenSound();
                        }
                        else
                        {
                            playDropSound();
                        }
                    }
                }
                else
                {
                    lastClickTimestamp = Time.time;
                }
            }
        }

        public virtual void OnPointerEnter(PointerEventData e)
        {
            // No tooltip is created while the inventory UI is closed.
            if (IngameUIManager.Instance.state == IngameUIManager.InventoryState.Closed) return;

            // The pointer event is kept so Update can keep the tooltip panel under the pointer.
            pointerData = e;

            // A fresh tooltip is loaded from Resources on every enter, and its child named "Panel"
            // is positioned and given the item's display name.
            tooltip = (GameObject)Instantiate(Resources.Load("UI/Tooltip"), Vector3.zero, Quaternion.identity);
            tooltipPanel = tooltip.transform.Find("Panel").transform;
            tooltipPanel.position = e.position;
            tooltip.GetComponentInChildren<TMP_Text>().SetText(this.inventorySlot.itemAsset.displayName);
        }

        public virtual void OnPointerExit(PointerEventData e)
        {
            DestroyTooltip();
        }

        public void DestroyTooltip()
        {
            if (tooltip != null)
            {
                // pointerData is cleared along with the tooltip, which stops Update from moving
                // the panel.
                pointerData = null;
                Destroy(tooltip);
            }
        }

        void Update()
        {
            // Both checks are needed because the pointer data and the tooltip are cleared in
            // different places.
            if (pointerData != null && tooltip != null)
            {
                tooltipPanel.position = pointerData.position;
            }
        }

        public void playDropSound()
        {
            if (this.inventorySlot.inventory.actor != null)
            {
                AudioManager.Instance.PlaySoundByName("inv drop", inventorySlot.inventory.actor.Position, 25f, 1f);
            }
            else
            {
                AudioManager.Instance.PlaySoundByName("inv drop", inventorySlot.inventory.tile.GetPosition(), 25f, 1f);
            }
        }

        public void playForbiddenSound()
        {
            if (this.inventorySlot.inventory.actor != null)
            {
                AudioManager.Instance.PlaySoundByName("forbidden", inventorySlot.inventory.actor.Position, 25f, 1f);
            }
            else
            {
                AudioManager.Instance.PlaySoundByName("forbidden", inventorySlot.inventory.tile.GetPosition(), 25f, 1f);
            }
        }

        void OnDestroy()
        {
            // Removes any tooltip still open so it does not outlive the slot element.
            this.DestroyTooltip();
        }
    }
}
