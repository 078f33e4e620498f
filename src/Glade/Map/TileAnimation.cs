/*
 * Abstract ScriptableObject base for tile animation assets; it declares no members.
 */
using UnityEngine;

namespace Glade.Map
{
    public abstract class TileAnimation : ScriptableObject
    {

        protected TileAnimation()
        {

        }
    }
}
