/*
 * Base class for procedures that show a modal input popup over the current form and await the
 * user's answer. ShowInput builds the popup on the main thread and lays the caller's buttons out
 * in rows. It then waits on a TaskCompletionSource that the popup's close callback completes with
 * the entry text. Buttons and the entry's Completed event only record a DialogResult and close the
 * popup. The text is returned only when that result is OK, and null otherwise.
 */
using System;
using System.Threading.Tasks;
using MiriTro.Managers;
using MiriTro.ServerModels;
using MiriTro.UI.Objects;
using MiriTro.Utilities;
using Xamarin.Forms;

namespace MiriTro.Procedures
{
    public abstract class InputBoxProcedure : AsyncProcedure
    {
        protected async Task<string> ShowInput(string title, string caption, string value, bool isNumeric, int decimalPlaces,
            DialogResult? defaultValue, params ButtonInfo[] buttonInfoList)
        {
            // With no current form the popup is never built, and the caller gets null at once.
            if (FormManager.Instance.CurrentForm == null)
                return null;

            // If the popup closes without a button or Completed event setting this, it stays null
            // and the method returns null.
            DialogResult? retVal = null;
            var dialogTask = new TaskCompletionSource<string>();
            StackLayout controlContainer = null;
            MiriTroEntry inputBox = null;

            // ReSharper disable once AccessToModifiedClosure

            void InputBoxResult()
            {
                // The popup manager calls this callback when it closes. It reads inputBox through
                // the closure because inputBox is only assigned inside the main-thread lambda.
                dialogTask.SetResult(inputBox.Text);
            }

            async Task CloseInputBox(DialogResult result)
            {
                // For a numeric box, OK with no parsable number leaves the popup open. Other
                // results still close it.
                if (result == DialogResult.OK && isNumeric && inputBox.NumericValue == null) return;

                retVal = result;

                await PopupManager.ClosePopupAsync();
            }

            MiriTroEntry CreateInputBox()
            {
                var result = new MiriTroEntry(null, true)
                {
                    Margin = new Thickness(20, 0, 20, 10),
                    HeightRequest = 40,
                    IsNumeric = isNumeric,
                    DecimalPlaces = decimalPlaces,
                    SelectAllOnFocus = true,
                    Text = value
                };

                // With a default result, pressing return in the entry closes the popup with that
                // result. Without one, Completed does nothing.
                if (defaultValue != null)
                {
                    result.Completed += async (s, e) =>
                    {
                        await CloseInputBox(defaultValue.Value);
                    };
                }

                return result;
            }

            // The UI is built on the main thread. This method returns to the await on dialogTask
            // without waiting for the build to finish.
            Helpers.SafeBeginInvokeOnMainThread(async () =>
            {
                controlContainer = CreateInputBoxContainer();
                inputBox = CreateInputBox();

                if (!string.IsNullOrWhiteSpace(title))
                {
                    controlContainer.Children.Add(new Label
                    {
                        Text = title,
                        Margin = new Thickness(0),
                        FontAttributes = FontAttributes.Bold,
                        FontSize = 16,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Center
                    });
                }

                controlContainer.Children.Add(new ScrollView
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = new Label
                    {
                        Text = caption,
                        Margin = new Thickness(0, 10)
                    }
                });

                controlContainer.Children.Add(inputBox);

                var buttonContainer = new Grid();
                var currentRow = 0;
                Grid currentRowButtonContainer = null;
                var currentRowButtonTextLength = 0;

                foreach (var buttonInfo in buttonInfoList)
                {
                    var thisButtonResult = buttonInfo.Result;
                    var button = new MiriTroButton(null)
                    {
                        Text = buttonInfo.Text,
                        HeightRequest = 40,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };

                    button.Clicked += async (s, e) => await CloseInputBox(thisButtonResult);

                    // A new row starts when this button's text would push the row past 20
                    // characters. For example, "OK" (2) and "Retry later" (11) share a row at 13
                    // characters. Adding "Cancel all" (10) would give 23, so it starts a new row.
                    // The first button always opens a row.
                    if (currentRowButtonContainer == null || currentRowButtonTextLength + button.Text.Length > 20)
                    {
                        currentRowButtonTextLength = 0;
                        currentRowButtonContainer = new Grid();
                        buttonContainer.RowDefinitions.Add(
                            new RowDefinition
                            {
                                Height = new GridLength(1, GridUnitType.Auto)
                            });
                        buttonContainer.Children.Add(currentRowButtonContainer, 0, 1, currentRow, currentRow + 1);
                        currentRow++;
                    }

                    // Star-sized columns split the row's width equally among its buttons.
                    currentRowButtonContainer.ColumnDefinitions.Add(
                        new ColumnDefinition
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        });
                    currentRowButtonTextLength += button.Text.Length;
                    currentRowButtonContainer.Children.Add(button, currentRowButtonContainer.ColumnDefinitions.Count - 1, 0);
                }

                controlContainer.Children.Add(buttonContainer);

                // The 100-unit top padding places the rounded box near the top of the screen
                // rather than centring it.
                var resultBG = new Grid
                {
                    Padding = new Thickness(10, 100, 10, 0),
                    Children =
                    {
                        new Grid
                        {
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            VerticalOptions = LayoutOptions.StartAndExpand,
                            Children =
                            {
                                new MiriTroRoundedBox
                                {
                                    BackgroundColor = ThemeManager.Current.FormBackgroundColor,
                                    CornerRadius = 5
                                },
                                controlContainer
                            }
                        }
                    }
                };

                // Passing InputBoxResult links the popup's closing to dialogTask, which is what
                // lets the await below finish.
                await PopupManager.ShowPopupAsync(resultBG, InputBoxResult, false);

                inputBox.Unfocus();
                inputBox.SetFocus();
            });

            var procResult = await dialogTask.Task;

            // Any result other than OK, including null, discards the typed text.
            return retVal == DialogResult.OK ? procResult : null;
        }

        /// <summary>
        /// Vertical container with padding and spacing, internal so other code can build popups
        /// with the same layout.
        /// </summary>
        internal static StackLayout CreateInputBoxContainer() => new StackLayout
        {
            Orientation = StackOrientation.Vertical,
            Padding = new Thickness(10),
            Spacing = 5
        };
    }
}
