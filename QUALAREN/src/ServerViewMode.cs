/*
 * Byte-sized view modes numbered from one; zero is no member.
 */
namespace QUALAREN
{
    public enum ServerViewMode : byte
    {
        Server = 1,

        Location,

        City,
    }
}
