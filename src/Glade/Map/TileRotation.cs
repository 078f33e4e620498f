using UnityEngine;
namespace Glade.Map
{
    [System.Serializable]
    /// how many time will the tile be rotated by 90° (clockwise)
    public enum TileRotation
    {
        /// <summary>
        /// The value is the number of turns, so Up (2) means a 180° turn.
        /// </summary>
        Down =0,
        Left = 1,
        Up = 2,
        Right = 3,
    }
}
