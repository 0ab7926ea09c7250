/*
 * Alignment choices that UI elements take for AlignX and AlignY.
 */
namespace TentacleUprising
{
    public enum Align
    {
        // vertical
        Top,
        Center,
        Bottom,

        // horizontal
        Left,
        Right
    }
}
