/*
 * Handle positions as bit flags; corners combine sides, so RightBottom 12 is Right 4 plus Bottom
 * 8.
 */
namespace brataza.Screenshot
{
    public enum RectPoint
    {
        Middle = 0,
        Left = 1,
        Top = 2,
        LeftTop = 3,
        Right = 4,
        RightTop = 6,
        Bottom = 8,
        LeftBottom = 9,
        RightBottom = 12
    }
}
