/*
 * Sends the application's collected log text to a server's upload endpoint, with at most one
 * upload running at a time. UploadLogs returns without sending when the server is unreachable or
 * there is no non-blank log content. It logs any failure instead of throwing it.
 */
using System;
using System.Threading;
using MiriTro.Interfaces;

namespace MiriTro.Managers.Web
{
	public class WebLogServicesManager : WebServicesManager
	{
		private static WebLogServicesManager _instance = null;
		/// <summary>
		/// Created on first access and then reused.
		/// </summary>
		public static WebLogServicesManager Instance => _instance ?? (_instance = new WebLogServicesManager());

		private static readonly SemaphoreSlim _lock = new SemaphoreSlim(1);

		protected WebLogServicesManager() : base()
		{
		}

		public async void UploadLogs(IServerConnection server, LogTypes logType = LogTypes.None)
		{
			// The reachability check runs before the lock is taken.
			if (!await NetworkManager.IsHostReachable(server))
				return;

			try
			{
				// The semaphore has a single slot, so concurrent calls wait here; early returns
				// still release it in the finally block.
				await _lock.WaitAsync();

				var logs = LogManager.GetLogContent();
				if (logs == null || string.IsNullOrWhiteSpace(logs.Content))
					return;
					
				LogManager.Info("Uploading logs", true);

				await PostAPI("Logs/v1/UploadLogs")
					.WithSilentAuthToken()
					.WithParameter("JsonLogLines", logs.Content)
					.WithParameter("LogType", logType.ToString())
					.WithServer(server)
					.WithResult<bool>()
					.ExecuteAsync(default);
			}
			catch (Exception ex)
			{
				LogManager.Error(ex, "Error upload logs", false);
			}
			finally
			{
				_lock.Release();
			}
		}
	}
}
