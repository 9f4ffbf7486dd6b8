/*
 * Handles app version information: an About popup, release notes read from a per-platform embedded
 * text file, a check against a version file on the active server, and the download and install of
 * an update package. Versions are dotted numeric strings that CompareVersion compares part by
 * part. The last release-note title shown is kept in SettingsManager.LastShownVersionNotes, which
 * ShowChanges writes and ClearCacheIfDifferentVersionAsync reads. The cache check therefore only
 * notices a new version if it runs before ShowChanges writes that setting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MiriTro.Interfaces;
using MiriTro.Managers.Caching;
using MiriTro.Managers.Web;
using MiriTro.UI.Objects;
using MiriTro.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace MiriTro.Managers
{
	public static class VersionManager
	{
		/// <summary>
		/// Set before the notes are dispatched, so ShowChanges does its work at most once per
		/// process, even if it is called again while the first call is still running.
		/// </summary>
		private static bool _changesShown = false;

		class ItemInfo
		{
			public string Title { get; set; }
			public string Details { get; set; }
		}



		/// <summary>
		/// Blank strings, "0", "0.0" and any value starting with "0.0." count as empty, so "0.0.7"
		/// is empty while "0.1" is not.
		/// </summary>
		public static bool IsEmptyVersion(string version)
        {
            return string.IsNullOrWhiteSpace(version) || version == "0" || version == "0.0" || version.StartsWith("0.0.");
        }

        /// <summary>
        /// Returns 1 when version2 is newer, -1 when version1 is newer, and 0 when they are equal.
        /// For "1.2" and "1.10" the second parts give 2 &lt; 10, so the result is 1. For "1.2" and
        /// "1.2.1" version1 runs out first, so the result is also 1. A part that is not an integer
        /// makes int.Parse throw.
        /// </summary>
        public static short CompareVersion(string version1, string version2)
        {
            if (string.IsNullOrWhiteSpace(version1) && string.IsNullOrWhiteSpace(version2))
                return 0;
            if (string.IsNullOrWhiteSpace(version1))
                return -1;
            // Only null or "" reaches this early exit, and with version1 present it makes version1
            // count as newer.
            if (string.IsNullOrEmpty(version2))
                return 1;
            var splitOrAppend1 = version1.Split('.');
            var splitOrAppend2 = version2.Split('.');

            for (int i = 0; i < Math.Max(splitOrAppend1.Length, splitOrAppend2.Length); i++)
            {
                if (i >= splitOrAppend1.Length)
                    return 1;
                if (i >= splitOrAppend2.Length)
                    return -1;
                int num1 = int.Parse(splitOrAppend1[i]);
                int num2 = int.Parse(splitOrAppend2[i]);
                if (num1 > num2)
                    return -1;
                if (num1 < num2)
                    return 1;
            }

            return 0;
        }

		public static async Task ShowAbout() {
			var changes = new List<ItemInfo>();
			
			var versionInfoService = DependencyService.Get<IVersionInfoService>();
			// Blank values are dropped, so rows for unset fields do not appear.
			void addItem(string name, string value) {
				if (!string.IsNullOrWhiteSpace(value)) {
					changes.Add(new ItemInfo {
						Title = name,
						Details = value
					});
				}
			}

			addItem(LocalizationManager.t("App Version"), versionInfoService.Version);
			addItem(LocalizationManager.t("Culture"), CultureInfo.CurrentCulture?.Name ?? LocalizationManager.t("n/a"));
			addItem(LocalizationManager.t("Device Local"), LocalizationManager.CurrentDeviceLocale?.NativeName ?? LocalizationManager.t("n/a"));
			
			// Server rows are added only with an active login, since they read ActiveServer and
			// LoginSession.
			if (SessionManager.Instance.IsLoggedIn) {
				addItem(LocalizationManager.t("Connection"), SessionManager.Instance.ActiveServer.ServerName);
				addItem(LocalizationManager.t("URL"), SessionManager.Instance.ActiveServer.PremiseUrl);
				addItem(LocalizationManager.t("User Name"), SessionManager.Instance.ActiveServer.UserName);
				addItem(LocalizationManager.t("Server Version"), SessionManager.Instance.ServerVersion);
				addItem(LocalizationManager.t("Server Description"), SessionManager.Instance.LoginSession.ServerDescription);
				addItem(LocalizationManager.t("Database Version"), SessionManager.Instance.DBVersion);
				addItem(LocalizationManager.t("Database Name"), SessionManager.Instance.LoginSession.DatabaseName);
			}

			await Helpers.InvokeOnMainThread(async () => {
				await ShowItems(LocalizationManager.t("About"), changes);
			});
		}

		private static string GetChangeNoteResourceName() {
            string resourceId;
            // Any platform other than iOS or Android gets an empty resource name.
            switch (Device.RuntimePlatform) {
                case "iOS":
                    resourceId = "MiriTro.ChangeNotes.iOS.txt";
                    break;

                case "Android":
                    resourceId = "MiriTro.ChangeNotes.Android.txt";
                    break;

                default:
                    resourceId = "";
                    break;
            }
            return resourceId;
        }

        private static IEnumerable<ItemInfo> GetChanges() {
            var assembly = typeof(VersionManager).GetTypeInfo().Assembly;
            using (Stream stream = assembly.GetManifestResourceStream(GetChangeNoteResourceName()))
            using (var reader = new StreamReader(stream)) {
				var result = new List<ItemInfo>();
				// The capture group keeps each matched version number in the output. Once blanks
				// are removed, "#1.4 Fixes #1.3 Stuff" splits into "1.4", " Fixes ", "1.3", "
				// Stuff". Titles then sit at even indexes and their text at odd ones. This pairing
				// holds only if the file starts with a marker and no section body is blank;
				// otherwise titles and details shift.
				var changeParts = Regex.Split(reader.ReadToEnd(), @"\#(\d+\.\d+(?:\.\d+)?)")
					.Where(t => !string.IsNullOrWhiteSpace(t))
					.ToArray();
				for (var i = 0; i < changeParts.Length; i++) {
					if (i % 2 == 0) {
						// Titles come out in file order, so the first entry is whichever section
						// appears first. ShowChanges and ClearCacheIfDifferentVersionAsync treat
						// that entry as the current version.
						result.Add(new ItemInfo { Title = changeParts[i].Trim().TrimStart('#') });
					} else {
						result.Last().Details = changeParts[i].Trim();
					}
				}
				return result;
            }
        }

		private static async Task ShowItems(string title, IEnumerable<ItemInfo> changes) {
			var close = new MiriTroButton {
				Text = LocalizationManager.t("OK"),
				HeightRequest = 40,
				Margin = new Thickness(20)
			};
			close.Clicked += async (s, e) => {
				await PopupManager.ClosePopupAsync();
			};

			var items = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 0, Padding = 10 };
			foreach (var change in changes) {
				var item = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 0 }
					.Render(i => i.Children.Add(new Label { Text = change.Title, FontSize = 18, FontAttributes = FontAttributes.Bold }))
					.Render(i => i.Children.Add(new Label { Text = change.Details, Margin = new Thickness(0,2,0,10) }));
				AccessibilityManager.Accessibility(item)
					.Set().Name(change.Title).Value(change.Details);
				items.Children.Add(item);
			}

			// Three rows: the title and the button size to their content, and the scrollable list
			// takes the rest.
			var lstContainer = new Grid {
			    RowDefinitions = {
			        new RowDefinition{Height = GridLength.Auto},
			        new RowDefinition{Height = GridLength.Star},
			        new RowDefinition{Height = GridLength.Auto}
			    },

			    Children = {
			        // Title
			        { new Label {
			                Text = title, 
			                Margin = new Thickness(0, 10, 0, 0), 
			                FontAttributes = FontAttributes.Bold, 
			                FontSize = 16, 
			                VerticalTextAlignment = TextAlignment.Center,
			                HorizontalTextAlignment = TextAlignment.Center
			            }, 0, 0
			        },

					{ new ScrollView {
							VerticalOptions = LayoutOptions.FillAndExpand,
							Content = items,
							Padding = 5
						}, 0, 1
					},

					{ close, 0, 2 }
				}
			};

			// Both children share the default cell, so the rounded box is drawn behind the list as
			// its background.
			var area = new Grid {
				Padding = new Thickness(10, 25),
				Children = {
					new MiriTroRoundedBox {BackgroundColor = ThemeManager.Current.FormBackgroundColor, CornerRadius = 5},
					lstContainer
				}
			};

			await PopupManager.ShowPopupAsync(area);
		}

		public static void ShowChanges() {
            if (_changesShown) {
                return;
            }

            _changesShown = true;
            Helpers.SafeBeginInvokeOnMainThread(async () => {
                var lastShownVersionNotes = GetLastShownVersionNotes();
                var allChanges = GetChanges();

                // Keeps entries newer than the last shown version, since CompareVersion(title,
                // last) < 0 means the title is newer. With last "1.3", entries "1.4" and "1.5" are
                // shown and "1.3" and older are not. With a null or empty last value every
                // comparison returns 1, so nothing is listed.
                var changes = allChanges.Where(c => CompareVersion(c.Title, lastShownVersionNotes) < 0).ToArray();
                if (changes.Any()) {
                    await ShowItems(LocalizationManager.t("What's New"), changes.Select(c => new ItemInfo {
                        Title = LocalizationManager.t("Version") + " " + c.Title,
                        Details = c.Details
                    }));
                }

                // Written even when nothing was shown, so the first title becomes the baseline for
                // the next run.
                SettingsManager.LastShownVersionNotes.Value = allChanges.First().Title;
            }, "Failed to display version history");
		}

		public static Task ShowAllChanges() {
			return Helpers.InvokeOnMainThread(async () => {
				await ShowItems(LocalizationManager.t("Version History"), GetChanges());
			});
		}

		public static async Task CheckForUpdate(bool notifyNoUpdate) {
			var versionInfoService = DependencyService.Get<IVersionInfoService>();
			if (!versionInfoService.CanPerformUpdate()) {
				return;
			}

			var address = SessionManager.Instance.ActiveServer.ConnectionURL.TrimEnd('/') + "/MobileApp/Version.txt";
			var content = await new HttpManager().DownloadAsText(address, null);
			// A null download is treated as blank, and blank content counts as no update.
			var nextVersion = (content ?? "").Trim();
			// CompareVersion(current, next) <= 0 means next is not newer. Current "2.1" against
			// "2.0" gives -1 and stops here; against "2.1.3" it gives 1 and goes on to the prompt.
			if (string.IsNullOrWhiteSpace(nextVersion) || CompareVersion(versionInfoService.Version, nextVersion) <= 0) {
				if (notifyNoUpdate) {
					await AlertManager.DisplayAlert(LocalizationManager.t("Up to date"), LocalizationManager.t("No update available"), LocalizationManager.t("OK"));
				}
				return;
			}

			await Helpers.InvokeOnMainThread(async () => {
				if (await AlertManager.DisplayAlert(
					LocalizationManager.t("Update Available"), 
					string.Join("\r\n",
					    LocalizationManager.t("An update is available"),
					    string.Format(LocalizationManager.t("Current Version: {0}"), DependencyService.Get<IVersionInfoService>().Version),
					    string.Format(LocalizationManager.t("Available Version: {0}"), nextVersion),
					    "",
					    LocalizationManager.t("Do you want to install it?")), LocalizationManager.t("Yes"), LocalizationManager.t("No"))) {
					await PerformAndroidUpdate();
				}
			});

		}

		private static async Task PerformAndroidUpdate() {
			var address = SessionManager.Instance.ActiveServer.ConnectionURL.TrimEnd('/') + "/MobileApp/pelnolix.zalrebex.apk";

			// Render assigns this while the popup is built on the main thread. The awaited call
			// completes that before the download starts, so the progress callbacks and the install
			// step find it set.
			Label progressLabel = null;
			await Helpers.InvokeOnMainThread(async () => {
				var area = new Grid {
					Padding = new Thickness(50, 200),
					Children = {
						new MiriTroRoundedBox {BackgroundColor = ThemeManager.Current.FormBackgroundColor, CornerRadius = 5},
						// Title
						{ new Label {
								Text = LocalizationManager.t("Downloading update") + "\r\n0%", 
								Margin = new Thickness(0, 10, 0, 0), 
								FontAttributes = FontAttributes.Bold, 
								FontSize = 15, 
								VerticalTextAlignment = TextAlignment.Center,
								HorizontalTextAlignment = TextAlignment.Center
							}.Render(l => progressLabel = l), 0, 0
						}
					}
				};

				await PopupManager.ShowPopupAsync(area, preventBack: true);
			});

			try {
				var saveAndLoad = DependencyService.Get<ISaveAndLoad>();
				var dest = saveAndLoad.Combine(await saveAndLoad.GetExternalAppFolder(), "Updates", "pelnolix.zalrebex.apk");

				// Each progress report is passed to the main thread to update the label text.
				await new HttpManager().DownloadAsFile(address, dest, new Progress<string>(progress => {
					Helpers.SafeBeginInvokeOnMainThread(() => {
						progressLabel.Text = LocalizationManager.t("Downloading update") + "\r\n" + progress;
					}, "");
				}));

				await Helpers.InvokeOnMainThread(() => {
					progressLabel.Text = LocalizationManager.t("Installing update...");
					return Task.FromResult(false);
				});
				// Pauses one second between showing the installing message and the InstallUpdate
				// call.
				await Task.Delay(1000);
				DependencyService.Get<IVersionInfoService>().InstallUpdate(dest);

			} finally {
				// Runs even when the download or install throws, so the popup is closed, and the
				// exception still reaches the caller.
				await PopupManager.ClosePopupAsync();
			}
		}

		private static string GetLastShownVersionNotes() {
			var result = SettingsManager.LastShownVersionNotes.Value;
			// An empty stored value with at least one configured server is replaced by "1.3", so
			// notes after 1.3 are shown. With no servers a null value stays, and ShowChanges lists
			// nothing.
			if (IsEmptyVersion(result) && ServersManager.Instance.GetServers().Count > 0) {
				result = "1.3";
			}

			return result;
		}

        public static async Task ClearCacheIfDifferentVersionAsync() {
            var lastShownVersionNotes = GetLastShownVersionNotes();
            // The UI cache is cleared whenever the first note title differs from the last shown
            // one, including when the stored value is older or null; equal versions leave the
            // cache untouched.
            if (CompareVersion(GetChanges().First().Title, lastShownVersionNotes) != 0) {
                await ClearCacheManager.ClearCacheAsync(ClearCacheManager.CacheTypes.UI);
            }
        }
    }
}
