/*
 * Loads and saves the application list as read-only collections of Application.
 */
using System.Collections.ObjectModel;
using QUALAREN.DataTypes;

namespace QUALAREN.Managers
{
  
    public interface ISibPersistenceHelper
    {
        ReadOnlyCollection<Application> ApplicationsLoad();

        void ApplicationsSave(ReadOnlyCollection<Application> applications);
    }
}
