/*
 * Gets installed browsers asynchronously, and the Application for a given full path.
 */
using System.Threading.Tasks;
using QUALAREN.DataTypes;

namespace QUALAREN.Managers
{
    public interface IApplicationHelper
    {
        Task<Application[]> InstalledBrowsersGet();
        
        Application ApplicationFromPathGet(string appFullPath);
    }
}
