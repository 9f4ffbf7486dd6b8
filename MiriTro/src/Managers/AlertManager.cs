/*
 * Shows toasts, action sheets and alerts over the current form's page. Every dialog method returns
 * early, with null, false or nothing, when FormManager has no current form. The alert variants
 * play the "error" sound when audio notifications are enabled and keep the form's spinner paused
 * for as long as the dialog is awaited. The ButtonInfo overload builds its own popup layout on the
 * main thread and completes a TaskCompletionSource from the popup's close callback, which is what
 * lets the caller await the chosen DialogResult.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using MiriTro.Utilities;
using MiriTro.UI.Pages;
using MiriTro.Interfaces;
using MiriTro.UI.Objects;
using MiriTro.ServerModels;

namespace MiriTro.Managers
{
	/// <summary>
	/// Pairs a button caption with the DialogResult reported when that button is clicked.
	/// </summary>
	public class ButtonInfo
	{
		public ButtonInfo(string text, DialogResult result)
		{
			Text = text;
			Result = result;
		}

		public string Text { get; private set; }

		public DialogResult Result { get; private set; }
	}

	/// <summary>
	/// Manages Toast Notification and Alerts
	/// </summary>
	public static class AlertManager
	{
		/// <summary>
		/// Shows a Toast Notification
		/// </summary>
		/// <param name="text"></param>
		/// <param name="timeout"></param>
		public static void DisplayToastNotification(string text, int timeout)
		{
			DependencyService.Get<IToastNotification>().Show(text, timeout);
		}

		/// <summary>
		/// Shows an action sheet
		/// </summary>
		/// <param name="title"></param>
		/// <param name="cancel"></param>
		/// <param name="destruction"></param>
		/// <param name="buttons"></param>
		/// <returns></returns>
		public static async Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
		{
			if (FormManager.Instance.CurrentForm is null)
				return null;

			// The pause scope is disposed only after the awaited dialog finishes, so the spinner
			// stays paused until the user dismisses it.
			using (FormManager.Instance.CurrentForm.PauseSpinner())
			{
				return await FormManager.Instance.CurrentForm.ToPage().DisplayActionSheet(title, cancel, destruction, buttons);
			}
		}

		/// <summary>
		/// Shows an alert
		/// </summary>
		/// <param name="title"></param>
		/// <param name="message"></param>
		/// <param name="cancel"></param>
		/// <returns></returns>
		public static async Task DisplayAlert(string title, string message, string cancel)
		{
			if (FormManager.Instance.CurrentForm is null)
				return;

			if (EventContext.AudioNotificationsEnabled)
			{
				DependencyService.Get<ISoundService>().Play("error");
			}

			using (FormManager.Instance.CurrentForm.PauseSpinner())
			{
				await FormManager.Instance.CurrentForm.ToPage().DisplayAlert(title, message, cancel);
			}
		}

		/// <summary>
		/// Shows an alert
		/// </summary>
		/// <param name="title"></param>
		/// <param name="message"></param>
		/// <param name="accept"></param>
		/// <param name="cancel"></param>
		/// <returns></returns>
		public static async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
		{
			if (FormManager.Instance.CurrentForm is null)
				return false;

			if (EventContext.AudioNotificationsEnabled)
			{
				DependencyService.Get<ISoundService>().Play("error");
			}

			using (FormManager.Instance.CurrentForm.PauseSpinner())
			{
				// Returns true when the accept button is chosen and false for cancel.
				return await FormManager.Instance.CurrentForm.ToPage().DisplayAlert(title, message, accept, cancel);
			}
		}

		/// <summary>
		/// Shows an alert
		/// </summary>
		/// <param name="title"></param>
		/// <param name="message"></param>
		/// <param name="buttonInfoList">Ordered list of button text (first is default, last is destructive)</param>
		/// <returns></returns>
		public static async Task<DialogResult?> DisplayAlert(string title, string message, params ButtonInfo[] buttonInfoList)
		{
			// Null is returned both when there is no current form and when the popup closes
			// without any button being clicked, because retVal is then never assigned.
			if (FormManager.Instance.CurrentForm is null)
				return null;

			if (EventContext.AudioNotificationsEnabled)
			{
				DependencyService.Get<ISoundService>().Play("error");
			}

			DialogResult? retVal = null;
			// Bridges the popup shown on the main thread back to this caller; its result is set
			// only by the popup's close callback.
			var dialogTask = new TaskCompletionSource<object>();

			Helpers.SafeBeginInvokeOnMainThread(async () =>
			{
				// The null-conditional operator is needed because the current form may have gone
				// away before this delegate runs on the main thread; a using statement accepts a
				// null resource.
				using (FormManager.Instance.CurrentForm?.PauseSpinner())
				{
					StackLayout stack = new StackLayout
					{
						Orientation = StackOrientation.Vertical,
						Padding = new Thickness(10),
						Spacing = 5
					};
					if (!string.IsNullOrWhiteSpace(title))
					{
						stack.Children.Add(new Label { Text = title, Margin = new Thickness(0), FontAttributes = FontAttributes.Bold, FontSize = 16, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center });
					}

					stack.Children.Add(new ScrollView
					{
						VerticalOptions = LayoutOptions.FillAndExpand,
						Content = new Label { Text = message, Margin = new Thickness(0, 10) }
					});

					Grid buttonGrid = new Grid();
					int buttonRow = 0;
					Grid buttonsRow = null;
					var buttonsRowLen = 0;

					foreach (var buttonInfo in buttonInfoList)
					{
						DialogResult buttonResult = buttonInfo.Result;

						MiriTroButton buttonData = new MiriTroButton
						{
							Text = buttonInfo.Text,
							HeightRequest = 40,
							HorizontalOptions = LayoutOptions.FillAndExpand
						};

						// Each handler captures its own copy of buttonResult from this iteration,
						// records the choice, and closes the popup; closing then triggers the
						// completion callback.
						buttonData.Clicked += async (s, e) =>
						{
							retVal = buttonResult;
							await PopupManager.ClosePopupAsync();
							return;
						};

						// Starts a new row when the running caption length would exceed 20
						// characters. For example, with "Cancel" (6), "Retry" (5) and "Delete
						// Everything" (17), the first two share a row (6 + 5 = 11), and the third
						// goes to a new row because 11 + 17 = 28. A single caption longer than 20
						// characters still fits in its own row.
						if (buttonsRow == null || (buttonsRowLen + buttonData.Text.Length) > 20)
						{
							buttonsRowLen = 0;
							buttonsRow = new Grid();
							buttonGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
							buttonGrid.Children.Add(buttonsRow, 0, 1, buttonRow, buttonRow + 1);
							buttonRow++;
						}

						// Each button in a row gets an equal star-width column, so all buttons on
						// one row share its width equally.
						buttonsRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
						buttonsRowLen += buttonData.Text.Length;
						buttonsRow.Children.Add(buttonData, buttonsRow.ColumnDefinitions.Count - 1, 0);
					}

					stack.Children.Add(buttonGrid);

					Grid overlayGrid = new Grid() { Padding = new Thickness(10) };
					// The rounded box and the stack share one grid cell, so the box acts as the
					// dialog's background, sized to the content and centered in the padded
					// overlay.
					overlayGrid.Children.Add(new Grid()
					{
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						VerticalOptions = LayoutOptions.CenterAndExpand,
						Children =
						{
							new MiriTroRoundedBox()
							{
								BackgroundColor = ThemeManager.Current.FormBackgroundColor,
								CornerRadius = 5
							},
							stack
						}
					});

					// The close callback completes dialogTask, which releases the await below.
					await PopupManager.ShowPopupAsync(overlayGrid, () => { dialogTask.SetResult(null); }, false);
				}
			});

			// By the time the task completes, a button click has already set retVal before closing
			// the popup, so it is safe to read here.
			await dialogTask.Task;
			return retVal;
		}
	}
}
