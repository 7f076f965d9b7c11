/*
 * Names three placements, Begin, Loop and End, valued 0 to 2.
 */
namespace MusicUtils.Enums
{
    public enum PlacementType
    {
        Begin,
        Loop,
        End
    }
}
