/*
 * Lets the player cycle through hairstyles and skin tones for a new character and shows a live
 * preview. The button listeners call ChangeHairStyle or ChangeSkinTone. Each moves a wrapping
 * index, puts the chosen asset into the matching slot of a private equipment inventory and
 * redraws. UpdateSpriteSheet layers those slots onto a render texture, copies it into a 256x128
 * texture and shows one 32x32 frame. SaveCharacterToDisk hands that same inventory to the
 * GameManager.
 */
using UnityEngine;
using Glade.Actors;
using UnityEngine.UI;
using Glade.Client;
using Glade.Items;
using Glade.Items.Armor;

namespace Glade.UI
{
    public class CharackterCreation : MonoBehaviour
    {
        [Header("Possible Selections")]
        public ItemAsset[] Hairstyles;

        /// <summary>
        /// Pairs the body and face assets of one skin tone, so changing the tone updates both slots
        /// together.
        /// </summary>
        [System.Serializable]
        public class SkinToneBundle
        {
            public ItemAsset body;
            public ItemAsset face;
        }

        public SkinToneBundle[] SkinTones;

        [Header("Interactive UI Elements")]
        public Button nextSkinTone;
        public Button prevSkinTone;
        public Button nextHairStyle;
        public Button prevHairStyle;

        [Header("Charackter display")]
        public RenderTexture renderTexture;

        public Material renderMaterial;
        protected Texture2D characterSpriteSheet;
        public Image charImage;

        InventoryEquipment equipmentInventory;

        /// <summary>
        /// Both indices start at 0 to match the assets that Start equips.
        /// </summary>
        int hairStyleIndex = 0;
        int skinToneIndex = 0;

        public void ChangeHairStyle(int direction)
        {
            // Any direction above zero steps forward, and zero or below steps back. With three
            // hairstyles, index 2 stepping forward wraps to 0, and index 0 stepping back wraps to
            // 2.
            if (direction > 0)
            {
                hairStyleIndex = hairStyleIndex == Hairstyles.Length - 1 ? 0 : hairStyleIndex + 1;
            }
            else
            {
                hairStyleIndex = hairStyleIndex == 0 ? Hairstyles.Length - 1 : hairStyleIndex - 1;
            }

            equipmentInventory.GetSlotOfArmorType(ArmorSlot.Hair).SetAsset(Hairstyles[hairStyleIndex], 1);
            UpdateSpriteSheet();
        }

        public void ChangeSkinTone(int direction)
        {
            if (direction > 0)
            {
                skinToneIndex = skinToneIndex == SkinTones.Length - 1 ? 0 : skinToneIndex + 1;
            }
            else
            {
                skinToneIndex = skinToneIndex == 0 ? SkinTones.Length - 1 : skinToneIndex - 1;
            }

            equipmentInventory.GetSlotOfArmorType(ArmorSlot.NakedChest)
                .SetAsset(SkinTones[skinToneIndex].body, 1);
            equipmentInventory.GetSlotOfArmorType(ArmorSlot.Face)
                .SetAsset(SkinTones[skinToneIndex].face, 1);
            UpdateSpriteSheet();
        }

        void Start()
        {
            // The equipment has to exist before the listeners below can fire, because every change
            // handler writes into it.
            equipmentInventory = new InventoryEquipment(GetComponent<MenuActor>(), 1, 8);
            equipmentInventory.GetSlotOfArmorType(ArmorSlot.Hair).SetAsset(Hairstyles[0], 1);
            equipmentInventory.GetSlotOfArmorType(ArmorSlot.NakedChest)
                .SetAsset(SkinTones[0].body, 1);
            equipmentInventory.GetSlotOfArmorType(ArmorSlot.Face).SetAsset(SkinTones[0].face, 1);

            nextHairStyle.onClick.AddListener(() => { ChangeHairStyle(1); });
            prevHairStyle.onClick.AddListener(() => { ChangeHairStyle(-1); });
            nextSkinTone.onClick.AddListener(() => { ChangeSkinTone(1); });
            prevSkinTone.onClick.AddListener(() => { ChangeSkinTone(-1); });

            // The sheet is created before the first UpdateSpriteSheet because the copy at the end
            // of that method writes into it. Point filtering keeps the pixel art sharp when it is
            // scaled.
            characterSpriteSheet = new Texture2D(256, 128, TextureFormat.RGBA32, false);
            characterSpriteSheet.filterMode = FilterMode.Point;
            UpdateSpriteSheet();
        }

        public void SaveCharacterToDisk()
        {
            GameManager.Instance.SaveCharacterToDisk(equipmentInventory);
        }

        public void UpdateSpriteSheet()
        {
            if (renderTexture == null) return;

            // The active render texture is swapped only long enough to clear ours, then restored
            // so other rendering is unaffected.
            var currentActiveRT = RenderTexture.active;
            RenderTexture.active = renderTexture;
            GL.Clear(true, true, Color.clear);
            RenderTexture.active = currentActiveRT;

            // Slots are blitted in inventory order onto the same render texture, so later slots
            // are drawn over earlier ones, with renderMaterial deciding how they combine.
            foreach (InventorySlot slot in equipmentInventory.inventorySlots)
            {
                var item = slot.itemAsset as ArmorItemAsset;

                if (item == null) continue;

                Debug.Log(item.name);
                ArmorSlot type = (ArmorSlot) slot.index;
                Debug.Log(type.ToString());

                Texture2D tex = null;

                // Only the hair, naked chest and face slots supply a texture; any other armor slot
                // is skipped.
                switch (type)
                {
                    case ArmorSlot.Hair: 
                        tex = item.spriteSheet;
                        break;
                    case ArmorSlot.NakedChest: 
                        tex = item.spriteSheet;
                        break;
                    case ArmorSlot.Face: 
                        tex = item.spriteSheet;
                        break;
                }

                if (tex != null)
                {
                    Graphics.Blit(tex, renderTexture, renderMaterial);
                }
            }

            Graphics.CopyTexture(renderTexture, characterSpriteSheet);

            // Takes the 32x32 frame at x 96, y 0 of the sheet. At 16 pixels per unit the sprite is
            // 2 units wide, with its pivot at the bottom-left corner.
            Sprite sprite = Sprite.Create(characterSpriteSheet, new Rect(96, 0, 32, 32), Vector2.zero, 16f);
            charImage.sprite = sprite;
        }
    }
}
