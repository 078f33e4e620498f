namespace Battlehub.Utils
{
    /// <summary>
    /// Names the cursors CursorHelper maps to textures; no cursor is named in this project yet.
    /// </summary>
    public enum KnownCursor
    {
    }
}
