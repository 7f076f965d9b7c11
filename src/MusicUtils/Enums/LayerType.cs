/*
 * Two music layer kinds: Primary has the value 0 and Secondary 1.
 */
namespace MusicUtils.Enums
{
    public enum LayerType
    {
        Primary,
        Secondary
    }
}
