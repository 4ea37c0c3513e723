/*
 * Ping contract: Send returns a PingResult asynchronously, and output text arrives through an
 * event. Result kinds are numbered from 1.
 */
using System;
using System.Threading.Tasks;

namespace ELDERIA
{
    public interface IPing
    {
        event EventHandler<PingOutputReceivedEventArgs> PingOutputReceivedAsync;
        Task<PingResult> Send(string host, int timeout, int times);
    }

    public enum PingResultType
    {
        Success = 1,
        Timeout = 2,
        UnknownHost = 3,
        Other = 4
    }
}
