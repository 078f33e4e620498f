/*
 * Shows one saved character in the selection menu and forwards the select and delete actions to
 * the title menu with this slot's index. SetSprite adds a MenuActor, loads that actor's armor
 * inventory through the GameManager and draws it. UpdateSpriteSheet layers each armor slot's
 * sprite sheet on a render texture and shows one 32x32 frame. The index and menu must be set
 * before either action is used.
 */
using Glade.Actors;
using Glade.Client;
using Glade.Items.Armor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Glade.UI
{
    public class CharacterSlot : MonoBehaviour
    {
        public Transform nametag;
        public Image sprite;

        [Header("Charackter display")]
        public RenderTexture renderTexture;
        public Material renderMaterial;
        protected Texture2D characterSpriteSheet;

        Items.InventoryEquipment equipmentInventory;

        UIElementTitle menu;
        int index;

        public void SetMenu(UIElementTitle menu) { this.menu = menu; }
        public void SetIndex(int index) { this.index = index; }
        public void SetName(string name)
        {
            // Every TMP_Text below the nametag gets the same name.
            var texts = nametag.GetComponentsInChildren<TMP_Text>();
            foreach (var t in texts)
            {
                t.SetText(name);
            }
        }

        public void SetSprite()
        {
            // The sheet is created before loading so UpdateSpriteSheet has a 256x128 target to
            // copy into.
            characterSpriteSheet = new Texture2D(256, 128, TextureFormat.RGBA32, false);
            characterSpriteSheet.filterMode = FilterMode.Point;

            MenuActor actor = this.gameObject.AddComponent<MenuActor>();

            equipmentInventory = GameManager.Instance.LoadArmorInventoryFromDisk(actor);

            UpdateSpriteSheet();
        }

        public void DeleteCharacter()
        {
            // The menu is asked to delete only inside the confirm callback passed to the dialog.
            var dialog = UIManager.Instance.Open(UIElement.Type.Confirm).GetComponent<UIElementConfirm>();
            dialog.Set(
                UIConfirmType.Confirm,
                "<color=white>Do you really want to delete this Character?</color>" +
                "\r\nAll progress will be lost.",
                () => {
                    menu.DeleteCharacter(index);
                }
            );
        }

        public void CharacterSelected()
        {
            menu.CharacterSelected(index);
        }

        public void UpdateSpriteSheet()
        {
            if (renderTexture == null) return;

            var currentActiveRT = RenderTexture.active;
            RenderTexture.active = renderTexture;
            GL.Clear(true, true, Color.clear);
            RenderTexture.active = currentActiveRT;

            // Slots are drawn in inventory order onto one render texture, so later layers land
            // over earlier ones according to renderMaterial.
            foreach (var slot in equipmentInventory.inventorySlots)
            {
                var item = slot.itemAsset as ArmorItemAsset;

                ArmorSlot type = (ArmorSlot) slot.index;

                Texture2D tex = null;

                switch (type)
                {
                    case ArmorSlot.Face:
                        tex = item.spriteSheet;
                        break;
                    // An empty chest slot falls back to the naked chest asset, so the body is
                    // still drawn.
                    case ArmorSlot.Chest:
                        var nakedChestItem =
                            equipmentInventory.GetSlotOfArmorType(ArmorSlot.NakedChest).itemAsset as
                                ArmorItemAsset;
                        tex = item == null ? nakedChestItem.spriteSheet : item.spriteSheet;
                        break;
                    case ArmorSlot.Head:
                        tex = item == null ? null : item.spriteSheet;
                        break;
                    // Hair is left out when the equipped head item has hidesHair set.
                    case ArmorSlot.Hair:
                        var headItem =
                            equipmentInventory.GetSlotOfArmorType(ArmorSlot.Head).itemAsset as
                                ArmorItemAsset;
                        if (headItem != null && headItem.hidesHair)
                        {
                            break;
                        }

                        tex = item == null ? null : item.spriteSheet;
                        break;
                }

                if (tex != null)
                {
                    Graphics.Blit(tex, renderTexture, renderMaterial);
                }
            }

            Graphics.CopyTexture(renderTexture, characterSpriteSheet);

            // This is the same 32x32 frame at x 96, y 0 as the creation preview, 2 units wide at
            // 16 pixels per unit.
            Sprite sprite = Sprite.Create(characterSpriteSheet, new Rect(96, 0, 32, 32), Vector2.zero, 16f);
            this.sprite.sprite = sprite;
        }
    }
}
