/*
 * Read-only application identity: arguments, company, product name and version.
 */
namespace QUALAREN
{
    public interface IApplicationInfo
    {
        IApplicationArgs Arguments { get; }

        string CompanyName { get; }

        string ProductName { get; }

        string ProductVersion { get; }
    }
}
