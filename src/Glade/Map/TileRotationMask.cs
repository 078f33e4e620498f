using UnityEngine;
using System;

namespace Glade.Map
{
    /// <summary>
    /// Flags combine by OR: Down | Up is 5, and Left | Righ is 10.
    /// </summary>
    [System.Serializable]
    [Flags]
    /// a mask which describes where (Up, down, left, right) are attached to tile similar .
    public enum TileRotationMask
    {
        /// by default down edge is on a tile
        Down = 1 << 0, // 1
        /// left
        Left = 1 << 1, // 2
        /// up
        Up = 1 << 2, // 4
        /// right
        Righ = 1 << 3, // 8
    }
}
