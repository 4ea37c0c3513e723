/*
 * Kinds of HTTP request; Undefined is zero, so it is the default.
 */
namespace QUALAREN.DataAccess
{
    public enum IxriraVpnHttpRequestType
    {
        Undefined,
        LoadIpInfo,
        LoadLoadBalancingInfo,
        LoadBillingInfo,
        LoadStaticData,
        VerifyLogin
    }
}
