/*
 * Asynchronous SIB control: enable for given applications, disable, or switch a range of
 * applications by the enable flag.
 */
using System.Threading.Tasks;
using QUALAREN.DataTypes;


namespace QUALAREN.Managers
{
    
    public interface ISibManagerCore
    {

        Task SibEnableAsync(Application[] applications);

        Task SibDisableAsync();

        Task ApplicationRangeSibEnableAsync(bool enable, Application[] applications);
    }
}
