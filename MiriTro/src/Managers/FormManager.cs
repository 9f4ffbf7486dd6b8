/*
 * Opens forms by name as pushed pages, closes the top page, refreshes every open form, and sends
 * changed data back to the web service. OpenForm builds a FormResult whose completion source is
 * completed by the form's close callback, or right away when the page could not be created, so
 * callers can await the close. Saving works per panel: objects whose SaveStatus is marked are
 * turned into a JSON payload, sent in one request, and unmarked only after that request completes.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.Utilities;
using MiriTro.UI;
using MiriTro.UI.Navigation;
using MiriTro.Managers.Web;

namespace MiriTro.Managers
{
    public class FormResult
    {
        /// <summary>
        /// Completed once, either by the close callback or by OpenForm on failure; Result and
        /// ResultObject are set before it completes.
        /// </summary>
        public TaskCompletionSource<object> ClosedCompletionSource { get; } = new TaskCompletionSource<object>();
        public FormResults Result { get; set; }
        public object ResultObject { get; set; }

        public FormResult()
        {
        }
    }

    public class FormManager
    {
        /// <summary>
        /// The Lazy wrapper creates the single instance on first access.
        /// </summary>
        public static FormManager Instance => _instance.Value;

        public IMiriTroPage CurrentForm { get; set; }

        static Lazy<FormManager> _instance = new Lazy<FormManager>(() => new FormManager());
        private FormManager()
        {
        }

        public Task RefreshAllAsync(EventContext context, PanelLoadingSources panelLoadingSource)
        {
            // All open forms refresh at the same time; the task ends when the last one finishes,
            // and a failure in any of them surfaces here.
            return Task.WhenAll(
                NavigationHelper.GetPages<IMiriTroForm>()
                    .Where(f => f != null)
                    .Select(f => f.RefreshAsync(context, panelLoadingSource)));
        }

        /// <summary>
        /// Opens a form by name, for linking.
        /// This currently only has two possible use cases, it's a list view to form link, or it's a form details form, and
        /// it needs to link to another tabular form (i.e. Worlds > World Details > Regions)
        /// </summary>
        public Task<FormResult> OpenFormByName(string formName, bool waitForClose = false, Dictionary<string, object> initVariables = null)
            => OpenForm(null, formName, waitForClose, initVariables);

        public Task<FormResult> OpenItemDetailsFormByName(string formName, string itemID, bool waitForClose = false, Dictionary<string, object> initVariables = null)
            => OpenForm(itemID, formName, waitForClose, initVariables);

        public async Task CloseTopAsync()
        {
            IMiriTroForm miriTroForm = FormManager.Instance.CurrentForm as IMiriTroForm;
            if (miriTroForm != null)
            {
                // A form is closed through its own CloseAsync so its close logic runs; any other
                // page is just popped.
                await miriTroForm.CloseAsync(null, null, true);
            }
            else
            {
                await NavigationHelper.PopPageAsync();
            }
        }

        /// <summary>
        /// Result stays Undefined if the form could not be created, and whoever waits for its close
        /// goes on. Waiting happens only when the page was actually pushed.
        /// </summary>
        private async Task<FormResult> OpenForm(string itemID, string formName, bool waitForClose, Dictionary<string, object> initVariables)
        {
            var retVal = new FormResult
            {
                Result = FormResults.Undefined,
                ResultObject = null
            };

            if (await CreateAndPushForm(itemID, formName, (cancelled, resultObject) =>
            {
                // The result fields are written before SetResult so a waiter resumed by it sees
                // them.
                retVal.Result = cancelled ? FormResults.Cancelled : FormResults.Closed;
                retVal.ResultObject = resultObject;
                retVal.ClosedCompletionSource.SetResult(null);
            }, initVariables))
            {
                // Without waitForClose the caller gets the result at once, still Undefined, and
                // can await ClosedCompletionSource itself.
                if (waitForClose)
                    await retVal.ClosedCompletionSource.Task;
            }
            else if (!retVal.ClosedCompletionSource.Task.IsCompleted)
            {
                retVal.ClosedCompletionSource.SetResult(null);
            }

            return retVal;
        }
        
        private async Task<bool> CreateAndPushForm(string itemID, string formName, FormClosedDelegate onFormClosed, Dictionary<string, object> initVariables)
        {
            // The StopWatch scope measures metadata loading and page creation together.
            using (StopWatch.Create("CreateAndPushForm"))
            {
                //Initialize metadata
                var webForm = await WebFormServicesManager.Instance.GetFormByName(formName);

                // Finally push the created page to the stack
                var page = await MiriTroFormPage.CreateForm(webForm, itemID, onFormClosed, initVariables);
                // A null page means creation failed; nothing is pushed and OpenForm completes the
                // waiter itself.
                if (page == null)
                    return false;

                await NavigationHelper.PushPageAsync(page.ToPage());
                return true;
            }
        }

        #region Save Methods

        public async Task<bool> SaveForm(IMiriTroForm miriTroForm, bool prompt)
        {
            // Reset first so WasSaved is true only after a save in this call finishes.
            miriTroForm.WasSaved = false;
            if (!HasFormChanged(miriTroForm))
                return miriTroForm.WasSaved;

            if (prompt && !await AlertManager.DisplayAlert(
                LocalizationManager.t("Save?"), LocalizationManager.t("Do you want to save?"),
                LocalizationManager.t("Yes"), LocalizationManager.t("No")))
            {
                // Declining the prompt may delete a new item on the server; see AbortNewItemForm.
                await AbortNewItemForm(miriTroForm);
                return false;
            }

            foreach (var panel in miriTroForm.Panels)
            {
                var payloadData = new JArray();
                var changedObjects = new List<IMiriTroObject>();

                var panelObjects = panel.FindObjects();
                foreach (var obj in panelObjects)
                {
                    // Objects with no SaveStatus are skipped here.
                    if (obj.SaveStatus?.IsMarkToSave() ?? false)
                    {
                        payloadData.Add(obj.GeneratePayloadData());
                        changedObjects.Add(obj);
                    }
                }

                if (changedObjects.Count > 0)
                {
                    await SendSavePayload(panel, payloadData);
                    foreach (var obj in changedObjects)
                        obj.SaveStatus?.ClearMarkToSave();
                }
            }

            miriTroForm.WasSaved = true;
            return true;
        }

        public async Task<bool> SaveObject(IMiriTroObject miriTroObject)
        {
            // A null SaveStatus makes this test false, so an object without one is still sent and
            // true is returned.
            if (miriTroObject.SaveStatus?.IsMarkToSave() == false)
                return false;

            var payloadData = new JArray { miriTroObject.GeneratePayloadData() };
            await SendSavePayload(miriTroObject, payloadData);
            miriTroObject.SaveStatus?.ClearMarkToSave();

            return true;
        }

        public bool HasFormChanged(IMiriTroForm miriTroForm)
        {
            foreach (var panel in miriTroForm.Panels)
            {
                var panelObjects = miriTroForm.FindObjects();
                if (panelObjects == null)
                    continue;

                foreach (var obj in panelObjects)
                {
                    // True at the first marked object found; objects without SaveStatus count as
                    // unchanged, and a form with no panels counts as unchanged.
                    if (obj.SaveStatus?.IsMarkToSave() == true)
                        return true;
                }
            }

            return false;
        }

        public async Task AbortNewItemForm(IMiriTroForm miriTroForm)
        {
            var miriTroPanel = miriTroForm.Panels?.FirstOrDefault();
            // Only the first panel's Delete_On_Cancel flag decides; a form with no panels aborts
            // nothing.
            if (miriTroPanel?.MiriTroPanelMembers.Panel.Delete_On_Cancel == true)
            {
                await WebFormServicesManager.Instance.AbortNewItemForm(
                    miriTroForm.MiriTroFormMembers.FormID, miriTroForm.MiriTroFormMembers.NewItemForm_FkColumnID,
                    miriTroForm.MiriTroFormMembers.NewItemForm_FkColumnName, miriTroForm.MiriTroFormMembers.ItemID);
            }
        }

        private Task SendSavePayload(IMiriTroEntity entity, JArray payloadData)
        {
            WebFormServicesManager webFormServicesManager = WebFormServicesManager.Instance;
            // Produces compact JSON such as {"PanelID":…,"ItemID":…,"Data":[…]}, where PanelID
            // comes from the entity's panel and ItemID from its owning form.
            string value = new JObject()
            {
                ["PanelID"] = entity.MiriTroPanel.MiriTroPanelMembers.Panel.Panel_ID,
                ["ItemID"] = entity.MiriTroForm.ItemID.ID,
                ["Data"] = payloadData
            }.ToString(Newtonsoft.Json.Formatting.None);

            return webFormServicesManager.SaveFormItemDetails(value);
        }
        #endregion
    }
}
