/*
 * Host name check outcome; Empty is zero, so it is also the default.
 */
namespace QUALAREN
{
    public enum HostNameValueValidity
    {
        Empty,
        Invalid,
        Valid,
    }
}
