/*
 * Maps cursor kinds to textures and applies them to the Unity system cursor, letting one owner
 * object hold the cursor at a time. The locker passed to a successful SetCursor blocks every other
 * caller until the same locker calls ResetCursor, which restores the default cursor. Every
 * overload ends in the four-argument texture overload; the kind-based ones pass a null texture
 * (the default cursor) when no texture was mapped.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Battlehub.Utils
{
    public class CursorHelper
    {
        private readonly Dictionary<KnownCursor, Texture2D> m_knownCursorToTexture = new Dictionary<KnownCursor,Texture2D>();
        /// <summary>
        /// Current cursor owner; null means any caller may set the cursor.
        /// </summary>
        private object m_locker;

        public void Map(KnownCursor cursorType, Texture2D texture)
        {
            m_knownCursorToTexture[cursorType] = texture;
        }

        public void Reset()
        {
            m_knownCursorToTexture.Clear();
        }

        public void SetCursor(object locker, KnownCursor cursorType)
        {
            SetCursor(locker, cursorType, new Vector2(0.5f, 0.5f), CursorMode.Auto);
        }

        public void SetCursor(object locker, KnownCursor cursorType, Vector2 hotspot, CursorMode mode)
        {
            Texture2D texture;
            if(!m_knownCursorToTexture.TryGetValue(cursorType, out texture))
            {
                texture = null;
            }

            SetCursor(locker, texture, hotspot, mode);
        }

        public void SetCursor(object locker, Texture2D texture)
        {
            SetCursor(locker, texture, new Vector2(0.5f, 0.5f), CursorMode.Auto);
        }

        public void SetCursor(object locker, Texture2D texture, Vector2 hotspot, CursorMode mode)
        {
            // A different owner cannot change the cursor, but the current owner may set it again.
            if (m_locker != null && m_locker != locker)
            {
                return;
            }

            if (texture != null)
            {
                // The hotspot arrives as a fraction of the texture size; e.g. (0.5, 0.5) on a
                // 32×32 texture becomes (16, 16).
                hotspot = new Vector2(texture.width * hotspot.x, texture.height * hotspot.y); //convert to pixel coords
            }

            m_locker = locker;
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            Cursor.SetCursor(texture, hotspot, mode);
        }

        public void ResetCursor(object locker)
        {
            // Only the current owner releases the cursor; when nobody holds it, a null locker also
            // matches and restores the default.
            if (m_locker != locker)
            {
                return;
            }

            m_locker = null;
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
    }
}
