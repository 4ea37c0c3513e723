/*
 * Exposes the five columns of a speed-test result table: server title, ping, download, upload and
 * score.
 */
using MonoMac.AppKit;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    public interface ISpeedTestResultDetailsTable
    {
        NSTableColumn ServerTitleColumn { get; }
        NSTableColumn PingColumn { get; }
        NSTableColumn DownloadSpeedColumn { get; }
        NSTableColumn UploadSpeedColumn { get; }
        NSTableColumn ScoreColumn { get; }
    }
}
