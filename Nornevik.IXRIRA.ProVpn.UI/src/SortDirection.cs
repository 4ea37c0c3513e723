/*
 * A sort order stored in a byte. Values start at 1, so zero matches neither direction.
 */
namespace Nornevik.IXRIRA.ProVpn.UI
{
    public enum SortDirection : byte
    {
        Ascending = 1,
        Descending
    }
}
