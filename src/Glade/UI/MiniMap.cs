using System.Collections.Generic;
using UnityEngine;
using Glade.Actors;
using Glade.Actors.Client;
using Glade.Map.Client;

namespace Glade.UI
{
    /// <summary>
    /// Shows MapManager.MiniMapTexture through MiniMapMaterial, scrolled so the owner stays in the
    /// middle, with an icon for each registered player.
    /// </summary>
    public class MiniMap : MonoBehaviour
    {
        public GameObject PlayerIconPrefab;
        /// <summary>
        /// UI units per tile between an icon and the owner's icon.
        /// </summary>
        public float iconScale = 2f;

        NetPlayer owner;
        Material material;
        readonly Dictionary<Actor, Transform> icons = new Dictionary<Actor, Transform>();

        public void SetOwner(NetPlayer owner)
        {
            this.owner = owner;
            material = MapManager.Instance.MiniMapMaterial;
            if (material != null)
            {
                material.mainTexture = MapManager.Instance.MiniMapTexture;
            }
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void AddPlayerIcon(Actor actor)
        {
            icons[actor] = Instantiate(PlayerIconPrefab, transform).transform;
        }

        public void RemovePlayerIcon(Actor actor)
        {
            if (icons.TryGetValue(actor, out Transform icon))
            {
                Destroy(icon.gameObject);
                icons.Remove(actor);
            }
        }

        void LateUpdate()
        {
            if (owner == null) return;
            // The texture holds 2 pixels per tile with the world origin at its centre.
            RenderTexture texture = MapManager.Instance.MiniMapTexture;
            if (material != null)
            {
                material.mainTextureOffset = new Vector2(owner.Position.x * 2f / texture.width, owner.Position.y * 2f / texture.height);
            }
            foreach (KeyValuePair<Actor, Transform> icon in icons)
            {
                icon.Value.localPosition = (icon.Key.Position - owner.Position) * iconScale;
            }
        }
    }
}
