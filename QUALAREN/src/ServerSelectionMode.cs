/*
 * Byte-sized selection modes numbered from one; zero is no member.
 */
namespace QUALAREN
{
    public enum ServerSelectionMode : byte
    {
        Manual = 1,

        Random,

        RandomCustom,
    }
}
