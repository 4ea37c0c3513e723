/*
 * Operating system name, version, architecture and platform as strings, plus app data and log
 * paths, link opening and application exit.
 */
namespace QUALAREN
{
    public interface IEnvironmentManager
    {
        string OperatingSystemName { get; }

        string OperatingSystemVersion { get; }

        string OperatingSystemArchitecture { get; }

        string Platform { get; }

        string AppDataPathGet(AppDataManagementType managementType);

        void OpenLink(string url);

        void AppExit();

        string LogLocalPathGet();
    }
}
