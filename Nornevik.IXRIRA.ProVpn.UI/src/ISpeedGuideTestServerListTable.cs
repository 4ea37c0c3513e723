/*
 * Exposes the columns and cells of a speed-test server table, one pair each for server name, ping,
 * download, upload and score, plus a progress indicator.
 */
using MonoMac.AppKit;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    public interface ISpeedGuideTestServerListTable
    {
        NSTableColumn ServerNameColumn { get; }
        NSTableColumn PingColumn { get; }
        NSTableColumn DownloadSpeedColumn { get; }
        NSTableColumn UploadSpeedColumn { get; }
        NSTableColumn ScoreColumn { get; }

        /// <summary>
        /// Only the name uses a button cell; the other cells are text.
        /// </summary>
        NSButtonCell  ServerNameCell { get; }
        NSTextFieldCell PingCell { get; }
        NSTextFieldCell DownloadSpeedCell { get; }
        NSTextFieldCell UploadSpeedCell { get; }
        NSTextFieldCell ScoreCell { get; }

        NSProgressIndicator ProgressIndicator { get; }
    }
}
