/*
 * Runs a named handler for an entity, either locally or through the server. If a locally
 * registered Handler subclass matches the name, it runs in-process. Otherwise the resolved
 * arguments go into a HandlerSession, which is sent to the server, and the reply's action is
 * interpreted by ProcessAction. Actions that need an answer, such as a dialog choice or a nested
 * handler result, append a response to the session and return Continue, so the loop sends the same
 * session back with those responses. Handler types are found once by attribute and cached in a
 * static dictionary shared by every instance.
 */
using System;
using System.Linq;
using System.Timers;
using System.Threading;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using Plugin.Settings;
using Newtonsoft.Json.Linq;
using MiriTro.Utilities;
using MiriTro.Interfaces;
using MiriTro.Enumerations;
using MiriTro.ServerModels;
using MiriTro.Managers.Web;
using MiriTro.UI;
using MiriTro.Managers;
using Newtonsoft.Json;
using MiriTro.Procedures;
using MiriTro.Handlers;
using HandlerAttribute = MiriTro.Handlers.HandlerAttribute;
using System.Security.Cryptography;

namespace MiriTro.Managers
{
    public class HandlerManager
    {
        /// <summary>
        /// Every construction calls LoadHandlers, but only the first one in the process fills the
        /// shared cache; later ones find it already set.
        /// </summary>
        public HandlerManager()
        {
            LoadHandlers();
        }

        /// <summary>
        /// Guards the one-time fill of the static _handlers map, so two managers constructed at
        /// once on different threads do not both scan for types.
        /// </summary>
        private static readonly object _lockObj = new object();

        /// <summary>
        /// Maps each HandlerAttribute Name to its Handler type. It is null until a HandlerManager
        /// has been constructed, and CreateHandler relies on that having happened.
        /// </summary>
        private static Dictionary<string, Type> _handlers = null;
        /// <summary>
        /// Two handler types with the same attribute Name make Dictionary.Add throw before
        /// _handlers is assigned, so the cache stays null and the next construction scans again.
        /// </summary>
        private void LoadHandlers()
        {
            lock (_lockObj)
            {
                if (_handlers == null)
                {
                    TypeLookupManager.TypeAttributeInfo<Handler, HandlerAttribute>[] associatedTypes
                        = TypeLookupManager.GetTypesWithAttribute<Handler, HandlerAttribute>();

                    // Fills a local dictionary and publishes it only when complete, so no reader
                    // sees a half-built map.
                    Dictionary<string, Type> handlers = new Dictionary<string, Type>();
                    foreach (TypeLookupManager.TypeAttributeInfo<Handler, HandlerAttribute> typeInfo in associatedTypes)
                    {
                        handlers.Add(typeInfo.Attribute.Name, typeInfo.Type);
                    }

                    _handlers = handlers;
                }
            }
        }

        /// <summary>
        /// Returns a fresh instance of the registered type on each call, made through its
        /// parameterless constructor. An unregistered name returns null, which sends InvokeHandler
        /// down the server path. The lookup uses the default case-sensitive comparer, and a null
        /// name throws from TryGetValue.
        /// </summary>
        private Handler CreateHandler(string name)
        {
            if (_handlers.TryGetValue(name, out Type type))
            {
                return Activator.CreateInstance(type) as Handler;
            }

            return null;
        }

        /// <summary>
        /// Only checks whether a name is set, not whether it is registered. For example, null, "",
        /// "  " and " none " give false, while "Save" gives true even if no local type exists.
        /// </summary>
        public static bool HasHandler(string handlerName)
        {
            return !string.IsNullOrWhiteSpace(handlerName) && !handlerName.Trim().Equals("None", StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Always returns Done for a local handler unless it throws. For a server handler the
        /// result depends on the final action in the exchange. A TitledException from a server
        /// error action propagates out of this method rather than becoming Error.
        /// </summary>
        public async ValueTask<HandlerResults> InvokeHandler(IMiriTroEntity sender, EventContext context, string handlerName, params string[] handlerArguments)
        {
            if (context == null)
            {
                context = new EventContext(sender);
            }

            // Records the entry point on the context, which may have just been created above,
            // before any argument is resolved against it.
            context.SetHandlerEntryPoint(handlerName);

            object[] parameters = new object[handlerArguments.Length];
            var handler = CreateHandler(handlerName);

            for (int i = 0; i < handlerArguments.Length; i++)
            {
                // Placeholders are resolved once per argument, in order, against the same sender
                // and context.
                var resolvedValue = PlaceholderManager.Resolve(sender, context, handlerArguments[i], false);

                // A local handler receives the resolved objects unchanged. The server needs text,
                // so a JToken becomes compact JSON, for example {"a":1}, and any other value
                // becomes its ToString.
                if (handler != null)
                {
                    parameters[i] = resolvedValue;
                }
                else if (resolvedValue is JToken)
                {
                    parameters[i] = (resolvedValue as JToken).ToString(Newtonsoft.Json.Formatting.None);
                }
                else
                {
                    parameters[i] = resolvedValue.ToString();
                }
            }

            // Resets the result to an empty string, so a handler that sets nothing leaves ""
            // rather than a value left by an earlier call on a shared context.
            context.Result.Set(string.Empty);

            if (handler != null)
            {
                await handler.Execute(sender, context, parameters);
                return HandlerResults.Done;
            }

            // FormID is null when the sender has no form or the form has no members, and the
            // session is still sent.
            HandlerSession handlerSession = new HandlerSession
            {
                HandlerName = handlerName,
                ItemID = sender.ItemID,
                FormID = sender.MiriTroForm?.MiriTroFormMembers?.FormID,
            };

            // With more than two arguments, all of them go in HandlerArguments and the two single
            // fields stay unset. With one or two, they fill HandlerArgument and HandlerArgument2
            // and the array stays unset. For example, ("a","b") sets both single fields, while
            // ("a","b","c") gives a three-element array.
            if (parameters.Length > 2)
            {
                handlerSession.HandlerArguments = parameters.Select(parameter => parameter.ToString()).ToArray();
            }
            else
            {
                if (parameters.Length > 0)
                {
                    handlerSession.HandlerArgument = Helpers.ChangeType<string>(parameters[0]);
                }

                if (parameters.Length > 1)
                {
                    handlerSession.HandlerArgument2 = Helpers.ChangeType<string>(parameters[1]);
                }
            }

            // Each pass replaces handlerSession with the server's reply, so responses added during
            // one pass travel in the next request.
            while (true)
            {
                // Support for the streamed call is checked on every pass, not once before the
                // loop.
                if (ServerFeaturesManager.INVOKE_HANDLER_STREAMED.Supports())
                {
                    handlerSession = await WebFormServicesManager.Instance.InvokeHandlerStreamed(handlerSession);
                }
                else
                {
                    handlerSession = await WebFormServicesManager.Instance.InvokeHandler(handlerSession);
                }

                // ProcessAction may add entries to handlerSession.Responses. On Continue that same
                // session object, with its new responses, is sent again.
                ActionContinueOptions actionOption = await ProcessAction(sender, context, handlerSession.ResultAction, handlerSession.Responses);

                if (actionOption != ActionContinueOptions.Continue)
                {
                    // Selected item IDs from the latest reply are copied into context variables
                    // before every exit, whether Done, Abort or Error.
                    if (context != null && handlerSession.SelectedItemIDs != null)
                    {
                        foreach (var itemIdPair in handlerSession.SelectedItemIDs)
                        {
                            context.SetVariable(itemIdPair.Key, itemIdPair.Value);
                        }
                    }

                    // Done leaves the loop and ends with Done; Continue falls through to another
                    // round trip.
                    if (actionOption == ActionContinueOptions.Done)
                    {
                        break;
                    }
                    else if (actionOption == ActionContinueOptions.Abort)
                    {
                        return HandlerResults.Abort;
                    }
                    else if (actionOption == ActionContinueOptions.Error)
                    {
                        return HandlerResults.Error;
                    }
                }
            }

            return HandlerResults.Done;
        }

        /// <summary>
        /// Outcome reported to callers of InvokeHandler, and to an outer handler through
        /// ProcessRaiseHandlerActionAsync.
        /// </summary>
        public enum HandlerResults
        {
            Done,
            Abort,
            Error
        }

        /// <summary>
        /// Continue means send the session again with the collected responses. Done ends the
        /// exchange with success, and Abort and Error end it with the matching HandlerResults
        /// value.
        /// </summary>
        private enum ActionContinueOptions
        {
            Continue,
            Done,
            Error,
            Abort
        }

        /// <summary>
        /// Dispatches on the runtime type of the server's action. A missing action gives Error, and
        /// an error action throws with the server's title and message. An action type not listed
        /// here is treated as Done, which ends the exchange.
        /// </summary>
        private async ValueTask<ActionContinueOptions> ProcessAction(IMiriTroEntity sender, EventContext context, HandlerAction handlerAction, List<HandlerActionResponse> responses)
        {
            switch (handlerAction)
            {
                case null:
                    {
                        return ActionContinueOptions.Error;
                    }
                case HandlerActionError handlerActionError:
                    {
                        throw new TitledException(handlerActionError.Title, handlerActionError.Message);
                    }
                case HandlerActionSuccess handlerActionSuccess:
                    {
                        return ProcessSuccessAction(context, handlerActionSuccess);
                    }
                case HandlerActionMessageBox handlerActionMessageBox:
                    {
                        return await ProcessMessageBoxActionAsync(handlerActionMessageBox, responses);
                    }
                case HandlerActionLanveRixDialog handlerActionLanveRixDialog:
                    {
                        return await ProcessLanveRixDialogActionAsync(handlerActionLanveRixDialog, responses);
                    }
                case HandlerActionToastNotification handlerActionToastNotification:
                    {
                        return ProcessToastNotificationAction(handlerActionToastNotification);
                    }
                case HandlerActionSave handlerActionSave:
                    {
                        return await ProcessSaveActionAsync(sender, handlerActionSave, responses);
                    }
                case HandlerActionReportProgress handlerActionReportProgress:
                    {
                        return ProcessReportProgressAction(sender, handlerActionReportProgress, responses);
                    }
                case HandlerActionOpenItemDetailsForm handlerActionOpenItemDetailsForm:
                    {
                        return await ProcessOpenItemDetailsFormActionAsync(handlerActionOpenItemDetailsForm, responses);
                    }
                case HandlerActionRaiseHandler action:
                    {
                        return await ProcessRaiseHandlerActionAsync(sender, context, action, responses);
                    }
                case HandlerActionPlaySound handlerActionPlaySound:
                    {
                        return ProcessPlaySoundAction(handlerActionPlaySound);
                    }
                case HandlerActionRefreshAllPanels action:
                    {
                        return await ProcessHandlerActionRefreshAllPanelsActionAsync(action, context);
                    }
                case HandlerActionCollection handlerActionCollection:
                    {
                        return await ProcessActionCollectionActionAsync(sender, context, handlerActionCollection, responses);
                    }
                case HandlerActionSetComboBoxSelectedValue handlerActionSetComboBoxSelectedValue:
                    {
                        return ProcessSetComboBoxSelectedValueAction(sender, context, handlerActionSetComboBoxSelectedValue);
                    }
                case HandlerActionSetMobileObjectProperty handlerActionSetMobileObjectProperty:
                    {
                        return await ProcessSetMobileObjectPropertyActionAsync(sender, context, handlerActionSetMobileObjectProperty);
                    }
                case HandlerActionInputBoxText handlerActionInputBoxText:
                    {
                        return await ProcessInputBoxTextActionAsync(sender, context, handlerActionInputBoxText, responses);
                    }
                case HandlerActionInputBoxNumeric handlerActionInputBoxNumeric:
                    {
                        return await ProcessInputBoxNumericActionAsync(sender, context, handlerActionInputBoxNumeric, responses);
                    }
            }

            return ActionContinueOptions.Done;
        }

        /// <summary>
        /// Widens string values to object for the form API. A null map stays null rather than
        /// becoming empty.
        /// </summary>
        private Dictionary<string, object> ToInitVariables(Dictionary<string, string> initVariables)
        {
            if (initVariables == null)
            {
                return null;
            }

            return initVariables.ToDictionary(i => i.Key, i => (object)i.Value);
        }

        /// <summary>
        /// Stores the server's success payload as the handler result, so callers read it from
        /// context.Result after InvokeHandler returns.
        /// </summary>
        private ActionContinueOptions ProcessSuccessAction(EventContext context, HandlerActionSuccess handlerActionSuccess)
        {
            if (context != null)
            {
                context.Result.Set(ParseResult(handlerActionSuccess.ResultObject, handlerActionSuccess.ResultType));
            }

            return ActionContinueOptions.Done;
        }

        /// <summary>
        /// Only "JObject" and "JArray" are parsed into JSON; any other type, including null,
        /// returns the raw string. Malformed JSON makes Parse throw a JsonReaderException, which
        /// propagates out of InvokeHandler.
        /// </summary>
        private object ParseResult(string value, string type)
        {
            switch (type)
            {
                case "JObject":
                    {
                        return JObject.Parse(value);
                    }
                case "JArray":
                    {
                        return JArray.Parse(value);
                    }
                default:
                    {
                        return value;
                    }
            }
        }

        /// <summary>
        /// Each dialog is shown through Helpers.InvokeOnMainThread, and the chosen button is
        /// captured in dialogResult. In the three-button cases a dismissed alert falls back to
        /// Cancel for YesNoCancel and to Abort for AbortRetryIgnore.
        /// </summary>
        private async Task<ActionContinueOptions> ProcessMessageBoxActionAsync(HandlerActionMessageBox handlerActionMessageBox, List<HandlerActionResponse> responses)
        {
            DialogResult? dialogResult = null;

            switch (handlerActionMessageBox.Buttons)
            {
                case MessageBoxButtons.OK:
                    {
                        await Helpers.InvokeOnMainThread(async () => {
                            await AlertManager.DisplayAlert(handlerActionMessageBox.Caption, handlerActionMessageBox.Text, LocalizationManager.t("OK"));
                            dialogResult = DialogResult.OK;
                        });
                        break;
                    }
                case MessageBoxButtons.OKCancel:
                    {
                        dialogResult = await DisplayAndReturn(DialogResult.OK, DialogResult.Cancel);
                        break;
                    }
                case MessageBoxButtons.RetryCancel:
                    {
                        dialogResult = await DisplayAndReturn(DialogResult.Retry, DialogResult.Cancel);
                        break;
                    }
                case MessageBoxButtons.YesNo:
                    {
                        dialogResult = await DisplayAndReturn(DialogResult.Yes, DialogResult.No);
                        break;
                    }
                case MessageBoxButtons.YesNoCancel:
                    {
                        await Helpers.InvokeOnMainThread(async () => {
                            var result = await AlertManager.DisplayAlert(handlerActionMessageBox.Caption, handlerActionMessageBox.Text, new ButtonInfo(Converters.GetDialogResultButtonText(DialogResult.Yes), DialogResult.Yes), new ButtonInfo(Converters.GetDialogResultButtonText(DialogResult.No), DialogResult.No), new ButtonInfo(Converters.GetDialogResultButtonText(DialogResult.Cancel), DialogResult.Cancel));
                            dialogResult = result ?? DialogResult.Cancel;
                        });
                        break;
                    }
                case MessageBoxButtons.AbortRetryIgnore:
                    {
                        await Helpers.InvokeOnMainThread(async () => {
                            var result = await AlertManager.DisplayAlert(handlerActionMessageBox.Caption, handlerActionMessageBox.Text, new ButtonInfo(Converters.GetDialogResultButtonText(DialogResult.Abort), DialogResult.Abort), new ButtonInfo(Converters.GetDialogResultButtonText(DialogResult.Retry), DialogResult.Retry), new ButtonInfo(Converters.GetDialogResultButtonText(DialogResult.Ignore), DialogResult.Ignore));
                            dialogResult = result ?? DialogResult.Abort;
                        });
                        break;
                    }
                default:
                    {
                        // Any button set not handled above throws before a dialog is shown.
                        throw new ArgumentOutOfRangeException("Invalid MessageBox option");
                    }
            }

            // With no Key the dialog is still shown, but the handler then ends with Abort and the
            // choice is not sent.
            if (handlerActionMessageBox.Key == null)
            {
                return ActionContinueOptions.Abort;
            }

            // If no choice was recorded, the exchange ends as Done without replying.
            if (dialogResult == null)
            {
                return ActionContinueOptions.Done;
            }

            // The reply carries the server's Key, and Continue sends it back in the next round
            // trip.
            responses.Add(new HandlerActionResponseMessageBox() { Key = handlerActionMessageBox.Key, DialogResult = dialogResult.Value });

            return ActionContinueOptions.Continue;

            // Maps the two-button alert's boolean onto the given pair. For example, YesNo with
            // true gives Yes and with false gives No.
            async Task<DialogResult> DisplayAndReturn(DialogResult accept, DialogResult cancel)
            {
                bool retVal = false;
                await Helpers.InvokeOnMainThread(async () => {
                    retVal = await AlertManager.DisplayAlert(handlerActionMessageBox.Caption, handlerActionMessageBox.Text, Converters.GetDialogResultButtonText(accept), Converters.GetDialogResultButtonText(cancel));
                });
                return retVal ? accept : cancel;
            }
        }

        /// <summary>
        /// Builds buttons in the fixed order OK, Yes, No, Cancel, Abort, Retry, each with text
        /// supplied by the server. There is no fallback here, so a dismissed dialog leaves
        /// dialogResult null.
        /// </summary>
        private async Task<ActionContinueOptions> ProcessLanveRixDialogActionAsync(HandlerActionLanveRixDialog handlerActionLanveRixDialog, List<HandlerActionResponse> responses)
        {
            DialogResult? dialogResult = null;

            var buttons = new List<ButtonInfo>();

            if (handlerActionLanveRixDialog.ShowOKButton)
                buttons.Add(new ButtonInfo(handlerActionLanveRixDialog.OKButtonText, DialogResult.OK));

            if (handlerActionLanveRixDialog.ShowYesButton)
                buttons.Add(new ButtonInfo(handlerActionLanveRixDialog.YesButtonText, DialogResult.Yes));

            if (handlerActionLanveRixDialog.ShowNoButton)
                buttons.Add(new ButtonInfo(handlerActionLanveRixDialog.NoButtonText, DialogResult.No));

            if (handlerActionLanveRixDialog.ShowCancelButton)
                buttons.Add(new ButtonInfo(handlerActionLanveRixDialog.CancelButtonText, DialogResult.Cancel));

            if (handlerActionLanveRixDialog.ShowAbortButton)
                buttons.Add(new ButtonInfo(handlerActionLanveRixDialog.AbortButtonText, DialogResult.Abort));

            if (handlerActionLanveRixDialog.ShowRetryButton)
                buttons.Add(new ButtonInfo(handlerActionLanveRixDialog.RetryButtonText, DialogResult.Retry));

            await Helpers.InvokeOnMainThread(async () => {
                dialogResult = await AlertManager.DisplayAlert(handlerActionLanveRixDialog.Caption, handlerActionLanveRixDialog.Text, buttons.ToArray());
            });

            // As with the message box, a missing Key ends with Abort and a missing choice ends
            // with Done.
            if (handlerActionLanveRixDialog.Key == null)
            {
                return ActionContinueOptions.Abort;
            }

            if (dialogResult == null)
            {
                return ActionContinueOptions.Done;
            }

            responses.Add(new HandlerActionResponseMessageBox() { Key = handlerActionLanveRixDialog.Key, DialogResult = dialogResult.Value });

            return ActionContinueOptions.Continue;
        }

        /// <summary>
        /// Shows the toast and ends the exchange; no response is sent.
        /// </summary>
        private ActionContinueOptions ProcessToastNotificationAction(HandlerActionToastNotification handlerActionToastNotification)
        {
            AlertManager.DisplayToastNotification(handlerActionToastNotification.Text, handlerActionToastNotification.Timeout);

            return ActionContinueOptions.Done;
        }

        /// <summary>
        /// The form is saved before Key is checked, so even a keyless save action saves and then
        /// ends the handler with Abort.
        /// </summary>
        private async ValueTask<ActionContinueOptions> ProcessSaveActionAsync(IMiriTroEntity sender, HandlerActionSave handlerActionSave, List<HandlerActionResponse> responses)
        {
            await FormManager.Instance.SaveForm(sender.MiriTroForm, false);

            if (handlerActionSave.Key == null)
            {
                return ActionContinueOptions.Abort;
            }

            // The response only echoes the Key, telling the server the save happened so the
            // exchange can continue.
            responses.Add(new HandlerActionResponse() { Key = handlerActionSave.Key });

            return ActionContinueOptions.Continue;
        }

        /// <summary>
        /// Ignores the action's payload and returns Continue, so the session is sent again at once.
        /// </summary>
        private ActionContinueOptions ProcessReportProgressAction(IMiriTroEntity sender, HandlerActionReportProgress handlerActionReportProgress, List<HandlerActionResponse> responses)
        {
            return ActionContinueOptions.Continue;
        }

        /// <summary>
        /// Opens the named details form for the server-given item, seeded with its init variables.
        /// Cancelling the form aborts the handler.
        /// </summary>
        private async ValueTask<ActionContinueOptions> ProcessOpenItemDetailsFormActionAsync(HandlerActionOpenItemDetailsForm handlerActionOpenItemDetailsForm, List<HandlerActionResponse> responses)
        {
            var formRes = await FormManager.Instance.OpenItemDetailsFormByName(handlerActionOpenItemDetailsForm.FormName, handlerActionOpenItemDetailsForm.ItemID, true, ToInitVariables(handlerActionOpenItemDetailsForm.InitVariables));
            if (formRes.Result == FormResults.Cancelled)
                return ActionContinueOptions.Abort;

            if (handlerActionOpenItemDetailsForm.Key != null)
            {
                // The form's result object is sent back as a string, with null turned into "", and
                // the exchange continues.
                responses.Add(new HandlerActionResponseOpenForm() { Key = handlerActionOpenItemDetailsForm.Key, ResultObject = Helpers.ChangeType<string>(formRes.ResultObject ?? "") });
                return ActionContinueOptions.Continue;
            }

            return ActionContinueOptions.Done;
        }

        /// <summary>
        /// Runs the named handler through a new manager, which reuses the shared static cache, in a
        /// child context built from the current one. The nested handler may itself be local or
        /// another server exchange.
        /// </summary>
        private async ValueTask<ActionContinueOptions> ProcessRaiseHandlerActionAsync(IMiriTroEntity sender, EventContext context, HandlerActionRaiseHandler action, List<HandlerActionResponse> responses)
        {
            var hm = new HandlerManager();
            var innerContext = new EventContext(sender, context);

            HandlerResults r = await hm.InvokeHandler(sender, innerContext, action.Handler, action.Parameters);

            var responseAction = new HandlerActionResponseRaiseHandler() { Key = action.Key, ResultObject = "" };
            // The response is added before the outcome is known and filled in afterwards. For
            // Abort or Error the exchange stops, so its empty ResultObject is never sent.
            responses.Add(responseAction);

            switch (r)
            {
                case HandlerResults.Done:
                    // On success the nested handler's result, or "" if it set none, becomes the
                    // value returned to the server.
                    responseAction.ResultObject = innerContext.Result.Get("");
                    return ActionContinueOptions.Continue;
                case HandlerResults.Abort:
                    return ActionContinueOptions.Abort;
                case HandlerResults.Error:
                default:
                    return ActionContinueOptions.Error;
            }
        }

        /// <summary>
        /// The sound always plays when the server lacks the audio-notifications feature. Only when
        /// the feature is supported does the static EventContext setting decide.
        /// </summary>
        private ActionContinueOptions ProcessPlaySoundAction(HandlerActionPlaySound handlerActionPlaySound)
        {
            if (!ServerFeaturesManager.AUDIO_NOTIFICATIONS.Supports() || EventContext.AudioNotificationsEnabled)
            {
                DependencyService.Get<ISoundService>().Play(handlerActionPlaySound.Sound);
            }

            return ActionContinueOptions.Done;
        }

        /// <summary>
        /// Refreshes every panel with the current context, tagged with the handler-refresh source,
        /// and ends the exchange.
        /// </summary>
        private async Task<ActionContinueOptions> ProcessHandlerActionRefreshAllPanelsActionAsync(HandlerActionRefreshAllPanels action, EventContext context)
        {
            await FormManager.Instance.RefreshAllAsync(context, PanelLoadingSources.HandlerRefreshAllPanels);
            return ActionContinueOptions.Done;
        }

        /// <summary>
        /// Runs the actions in order, sharing one responses list, and stops at the first result
        /// that is not Done, returning it. For example, [toast, keyed message box, sound] returns
        /// Continue after the message box, and the sound does not play. An empty collection gives
        /// Done.
        /// </summary>
        private async ValueTask<ActionContinueOptions> ProcessActionCollectionActionAsync(IMiriTroEntity sender, EventContext context, HandlerActionCollection handlerActionCollection, List<HandlerActionResponse> responses)
        {
            foreach (var action in handlerActionCollection.Actions)
            {
                ActionContinueOptions actionRes = await ProcessAction(sender, context, action, responses);

                if (actionRes != ActionContinueOptions.Done)
                {
                    return actionRes;
                }
            }

            return ActionContinueOptions.Done;
        }

        /// <summary>
        /// Passes the name, id and text to the procedure as positions 0, 1 and 2, without waiting
        /// for a result, and ends the exchange.
        /// </summary>
        private ActionContinueOptions ProcessSetComboBoxSelectedValueAction(IMiriTroEntity sender, EventContext context, HandlerActionSetComboBoxSelectedValue handlerActionSetComboBoxSelectedValue)
        {
            new SetComboBoxSelectedValueProcedure().Execute(sender, context, null, new ProcedureParameters(
                (0, handlerActionSetComboBoxSelectedValue.ObjectName),
                (1, handlerActionSetComboBoxSelectedValue.Id),
                (2, handlerActionSetComboBoxSelectedValue.Text)
                ));

            return ActionContinueOptions.Done;
        }

        /// <summary>
        /// Passes the object name, property and value as positions 0, 1 and 2, awaits the
        /// procedure, and ends the exchange.
        /// </summary>
        private async ValueTask<ActionContinueOptions> ProcessSetMobileObjectPropertyActionAsync(IMiriTroEntity sender, EventContext context, HandlerActionSetMobileObjectProperty handlerActionSetMobileObjectProperty)
        {
            await new SetMobileObjectPropertyProcedure().ExecuteAsync(sender, context, null, new ProcedureParameters(
                (0, handlerActionSetMobileObjectProperty.ObjectName),
                (1, handlerActionSetMobileObjectProperty.Property),
                (2, handlerActionSetMobileObjectProperty.Value)
                ));

            return ActionContinueOptions.Done;
        }

        /// <summary>
        /// Supplies only positions 1 and 2, then reads the answer back from context.Result, which
        /// the procedure is expected to fill. DialogResult reports whether a value is present, and
        /// Value is null if not. Unlike the dialog actions, this always continues, even without a
        /// Key.
        /// </summary>
        private async Task<ActionContinueOptions> ProcessInputBoxTextActionAsync(IMiriTroEntity sender, EventContext context, HandlerActionInputBoxText handlerActionInputBoxText, List<HandlerActionResponse> responses)
        {
            await new ShowInputBoxStringProcedure().ExecuteAsync(sender, context, null, new ProcedureParameters(
                (1, handlerActionInputBoxText.Value),
                (2, handlerActionInputBoxText.Caption)
                ));

            responses.Add(new HandlerActionResponseInputBoxText() { Key = handlerActionInputBoxText.Key, DialogResult = context.Result.HasValue, Value = context.Result.Get<string>(null) });

            return ActionContinueOptions.Continue;
        }

        /// <summary>
        /// Adds the decimal places at position 3. A missing answer is sent as false with a Value of
        /// 0, and the exchange always continues.
        /// </summary>
        private async Task<ActionContinueOptions> ProcessInputBoxNumericActionAsync(IMiriTroEntity sender, EventContext context, HandlerActionInputBoxNumeric handlerActionInputBoxNumeric, List<HandlerActionResponse> responses)
        {
            await new ShowInputBoxNumericProcedure().ExecuteAsync(sender, context, null, new ProcedureParameters(
                (1, handlerActionInputBoxNumeric.Value),
                (2, handlerActionInputBoxNumeric.Caption),
                (3, handlerActionInputBoxNumeric.DecimalPlaces)
                ));

            responses.Add(new HandlerActionResponseInputBoxNumeric() { Key = handlerActionInputBoxNumeric.Key, DialogResult = context.Result.HasValue, Value = context.Result.Get<decimal>(0m) });

            return ActionContinueOptions.Continue;
        }
    }
}
