/*
 * Holds one pending app-link string under a lock and hands it to ProcessAppLink exactly once. The
 * link must be an absolute URI whose path has exactly two segments; its query pairs are
 * URL-decoded into a case-insensitive dictionary. The second segment selects a handler:
 * "newserver" logs out toward the linked server, and "pin" fills a PIN into the forgot-password
 * page if that page is current. The method returns true only when a handler acted.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MiriTro.Interfaces;
using MiriTro.UI.Pages;
using System.Collections.Generic;
using System.Net;

namespace MiriTro.Managers
{
	/// <summary>
	/// Manages App Link functionality
	/// </summary>
	public static class AppLinkManager
	{
		/// <summary>
		/// Guards _appLink so that SetAppLink and the take-and-clear in GetAppLink cannot
		/// interleave.
		/// </summary>
		private static readonly object _lockObj = new object();

		private static string _appLink;

		/// <summary>
		/// Processes an app link
		/// </summary>
		/// <returns></returns>
		public static async Task<bool> ProcessAppLink(CancellationToken cancellationToken = default)
		{
			// GetAppLink clears the stored link, so a link is consumed even if processing later
			// returns false.
			string appLink = GetAppLink();

			if (string.IsNullOrWhiteSpace(appLink))
				return false;

			// The Uri constructor throws if the string is not a valid absolute URI.
			Uri uri = new Uri(appLink);

			var parameters = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);

			// Segments includes the leading "/", so the path "/pin" gives the two segments "/" and
			// "pin". A trailing slash, as in "/pin/", makes the second segment "pin/", which
			// matches no handler.
			if (uri.Segments.Length != 2)
				return false;

			// Each match is a name made of characters other than & and ?, followed by "=" and a
			// value running up to the next "&". For example, "?pin=1234&x=y" yields pin = 1234 and
			// x = y; pairs without "=" are skipped.
			var regex = new Regex("(?:(?<Name>[^\\&\\?]+?)\\=(?<Value>[^\\&]+))");
			foreach (Match m in regex.Matches(uri.Query))
			{
				string value = WebUtility.UrlDecode(m.Groups["Value"].Value ?? "");
				// Dictionary.Add throws on a repeated name, and the dictionary compares names
				// case-insensitively, so "Pin" and "pin" count as the same name.
				parameters.Add(m.Groups["Name"].Value, value);
			}

			switch (uri.Segments[1].ToLower())
			{
				case "newserver":
					return await ProcessNewServerAppLink(parameters, cancellationToken);
				case "pin":
					return ProcessPinAppLink(parameters);
				default:
					return false;
			}
		}

		private static bool ProcessPinAppLink(Dictionary<string, string> parameters)
		{
			if (!parameters.TryGetValue("pin", out string value))
				return false;

			if (App.MainNavigationPage.CurrentPage is not ForgotPasswordPage forgotPasswordPage)
				return false;

			forgotPasswordPage.SetPIN(value);
			return true;
		}

		private static async Task<bool> ProcessNewServerAppLink(Dictionary<string, string> parameters, CancellationToken cancellationToken)
		{
			// Defaults to a Premise server. Unknown keys are ignored, and a "type" value that
			// Enum.TryParse rejects aborts with false.
			AppLinkServerInfo appLinkServerInfo = new AppLinkServerInfo { ServerType = ServerTypes.Premise };

			// Extract parameters
			foreach (var parameter in parameters)
			{
				switch (parameter.Key.ToLower())
				{
					case "type":
						if (!Enum.TryParse(parameter.Value, out ServerTypes serverType))
							return false;
						appLinkServerInfo.ServerType = serverType;
						break;
					case "url":
						appLinkServerInfo.URL = parameter.Value;
						break;
					case "desc":
						appLinkServerInfo.Description = parameter.Value;
						break;
					case "username":
						appLinkServerInfo.Username = parameter.Value;
						break;
				}
			}

			// Have Connection Info
			if (!string.IsNullOrWhiteSpace(appLinkServerInfo.URL))
			{
				// If no active server
				if (SessionManager.Instance.ActiveServer is null)
				{
					await SessionManager.Instance.PerformLogout(appLinkServerInfo, cancellationToken);
					return true;
				}
				else if ((SessionManager.Instance.ActiveServer.PremiseUrl ?? "").Equals(appLinkServerInfo.URL, StringComparison.CurrentCultureIgnoreCase) == false)
				{
					await SessionManager.Instance.PerformLogout(appLinkServerInfo, cancellationToken);
					return true;
				}
			}
			return false;
		}

		private static string GetAppLink()
		{
			lock (_lockObj)
			{
				// Returns the stored link and resets it to null under the lock, so each link set
				// through SetAppLink is handed out at most once.
				if (_appLink is null)
					return null;

				var appLink = _appLink;

				_appLink = null;

				return appLink;
			}
		}

		/// <summary>
		/// Sets the app link
		/// </summary>
		/// <param name="appLink"></param>
		public static void SetAppLink(string appLink)
		{
			lock (_lockObj)
			{
				// A newer link replaces any link that has not yet been processed.
				_appLink = appLink;
			}
		}
	}
}
