/*
 * Startup arguments, here only a read-only flag for server-load visibility.
 */
namespace QUALAREN
{
    public interface IApplicationArgs
    {
        bool IsServerLoadVisible { get; }
    }
}
