/*
 * Origin of an action, engine or user; Engine is zero, the default.
 */
namespace QUALAREN
{
    public enum EventSource
    {
        Engine,
        User
    }
}
