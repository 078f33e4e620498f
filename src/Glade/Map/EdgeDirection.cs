/*
 * Names the tile sides an edge touches, by one, two or three sides, or closed. Values count up
 * from 0 and are not bit flags, so sides cannot be OR-ed together.
 */
namespace Glade.Map
{
    public enum EdgeDirection
    {
        Top,
        Right,
        Bottom,
        Left,
        TopRight,
        TopBottom, // vertical
        TopLeft,
        RightLeft, // horizontal
        RightBottom,
        BottomLeft,
        TopRightBottom,
        RightBottomLeft,
        BottomLeftTop,
        LeftTopRight,
        closed
    }
}
