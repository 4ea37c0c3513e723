/*
 * Contract for loading remote data. Billing, load-balancing, IP info and static data loads and
 * PPTP authentication return tasks wrapping a TaskResult, beside a void LoadIpInfo. Three loads
 * take retryOnFail, defaulting to true, and separate calls cancel PPTP authentication or abort all
 * clients.
 */
using System.Threading.Tasks;
using QUALAREN.DataTypes;
using ELDERIA;

namespace QUALAREN.DataAccess
{
    public interface IDataLoader
    {
        Task<TaskResult<DataTypes.BillingInfo>> BillingInfoLoad(BillingInfoLoadArgs args, bool retryOnFail = true);

        void LoadIpInfo();

        Task<TaskResult<LoadBalancingInfo>> LoadBalancingInfoLoad();

        Task<TaskResult<IpInfo>> IpInfoLoadTaskGet(bool retryOnFail = true);

        Task<TaskResult<StaticData>> StaticDataLoad(bool retryOnFail = true);

        Task<TaskResult<PptpAuthenticationResult>> PptpAuthenticate(PptpAuthenticationArgs args);

        bool PptpAuthenticationCancel();

        void AbortAllClients();
    }
}
