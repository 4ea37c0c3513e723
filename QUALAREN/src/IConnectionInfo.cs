/*
 * Read-only server address and title, with separate TCP and UDP ports.
 */
namespace QUALAREN
{
    public interface IConnectionInfo
    {
        string IpAddress { get; }

        string Title { get; }

        int PortTCP { get; }

        int PortUDP { get; }
    }
}
