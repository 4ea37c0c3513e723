using System.Threading;
using System.Threading.Tasks;

namespace Nornevik.IXRIRA.ProVpn.VpnClients
{
	internal static class OpenVpnHelper
	{
		/// <summary>
		/// Quick wrapper method that allows you to wait for a task which allows for cancellation. Use this because using it with WaitHandle includes running queued methods instead of waiting on the main thread.
		/// </summary>
		public static async Task ToCancelable(this Task task, CancellationToken cancellationToken)
		{
			await task.WaitAsync(cancellationToken);
			cancellationToken.ThrowIfCancellationRequested();
		}
	}
}
