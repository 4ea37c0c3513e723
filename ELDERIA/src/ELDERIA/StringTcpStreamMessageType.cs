/*
 * Three message kinds, numbered 0 to 2, for string stream reads.
 */
namespace ELDERIA
{
    public enum StringTcpStreamMessageType
    {
        READ_NOT_ALLOWED = 0,
        REMOTE_HOST_GRACEFULLY_CLOSED_CONNECTION = 1,
        STRING_RECEIVED = 2
    }
}
