/*
 * Hosts a server-defined form as a page whose panels appear as tabs, and drives its load, refresh
 * and close life cycle. CreateForm builds the page and runs Initialize, which checks the form
 * data, raises the before-init event, builds one view per tab-shown panel and raises the
 * after-init event before loading data; a null result means the check or one of these steps
 * failed. Data flows through the nested PayloadManager, which raises the before-data event,
 * fetches a JSON payload for the chosen panels from WebFormServicesManager, hands its form, panel
 * and object sections to their consumers, then raises the after-data event. Panels carry a
 * RequireLoading flag that refresh calls set and loads clear, so only the active tab and, when
 * asked, auto-load panels are fetched at once, while the rest wait until their tab is chosen. The
 * _closing flag, set by CloseAsync, stops later loads and refreshes, and is reset when a close is
 * vetoed or the page cannot be popped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.Managers.Web;
using MiriTro.ServerModels;
using MiriTro.UI.Objects;
using MiriTro.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Helpers = MiriTro.Utilities.Helpers;

namespace MiriTro.UI.Navigation
{
    public partial class MiriTroFormPage : MiriTroPage, IMiriTroForm, IMiriTroPage, IMiriTroEntity
    {
        #region Fields

        /// <summary>
        /// Called by CloseAsync once the page has been popped, with the cancel flag and
        /// ResultObject.
        /// </summary>
        private readonly FormClosedDelegate _onFormClosed;

        /// <summary>
        /// Passed to every form-load event context, so the before-init, after-init, before-data and
        /// after-data handlers all see the same starting variables.
        /// </summary>
        private readonly Dictionary<string, object> InitVariables;

        /// <summary>
        /// Collapse state keyed by object name; names never set read as not collapsed.
        /// </summary>
        private readonly Dictionary<string, bool> CollapsedObjects;

        /// <summary>
        /// Only the panels marked Panel_Show_Tab, in FormData order, so a position in this array
        /// can differ from a panel's PanelIndex.
        /// </summary>
        private IMiriTroPanel[] _panels;

        private Grid _mainGrid;

        private static int _nextInstanceID;

        /// <summary>
        /// Set by RefreshAsync and cleared at the start of LoadPanels; OnAppearing reloads the
        /// panels while it is set.
        /// </summary>
        private bool _requireFormRefresh;

        /// <summary>
        /// Set by CloseAsync; while true, loads, refreshes and back presses do nothing further.
        /// </summary>
        private bool _closing;

        /// <summary>
        /// Set only at the end of a successful Initialize; CloseAsync uses it to decide whether a
        /// failed pop resets _closing.
        /// </summary>
        private bool _initialized;

        private MiriTroTabBarSwitcher _tabBarSwitcher;

        /// <summary>
        /// While this is held, tab-switch loading shows no progress of its own; OnAppearing and
        /// OnDisposed release it.
        /// </summary>
        private IDisposable _formLoadProgress;
        
        private PayloadManager _payloadManager;

        #endregion

        #region Public Properties

        public int InstanceID { get; private set; }

        public IMiriTroForm MiriTroForm => this;

        public IMiriTroPanel MiriTroPanel => null;

        public IMiriTroObject MiriTroObject => null;

        public MiriTroFormMembers MiriTroFormMembers { get; }

        public IMiriTroPanel[] Panels => _panels;

        /// <summary>
        /// Position of the chosen tab in Panels, or -1 when there is no tab switcher.
        /// </summary>
        private int SelectedTabIndex => _tabBarSwitcher?.SelectedTab ?? -1;

        public object ResultObject { get; private set; }

        public IReadOnlyDictionary<string, string> Variables { get; set; }

        /// <summary>
        /// Indexes Panels by tab position, not by PanelIndex, because hidden panels have no tab.
        /// </summary>
        public IMiriTroPanel ActivePanel
        {
            get
            {
                if (SelectedTabIndex == -1)
                    return null;
                return Panels?[SelectedTabIndex];
            }
        }

        /// <summary>
        /// The PanelIndex of the chosen tab's panel, so with panels A (shown), B (hidden) and C
        /// (shown), choosing the second tab gives C and yields C's own index rather than the tab
        /// position 1.
        /// </summary>
        public int ActivePanelIndex => ActivePanel?.PanelIndex ?? -1;

        bool IMiriTroForm.WasSaved { get; set; }

        /// <summary>
        /// True while LoadPanels or tab-switch loading runs, reset in finally blocks so an
        /// exception cannot leave it set.
        /// </summary>
        public bool IsLoading { get; private set; }

        public override bool ShowHomeMenuOption => true;

        public override bool ShowLogoutMenuOption => false;

        public override bool ShowSettingsMenuOption => false;



        VariableScope IMiriTroForm.Variables { get; } = new VariableScope();

        private FormData FormData => MiriTroFormMembers.FormData;

        #endregion

        #region Public Methods

        /// <summary>
        /// Builds and initializes a form page; if Initialize reports false the page is disposed and
        /// null is returned, so callers must check for null.
        /// </summary>
        public static async Task<MiriTroFormPage> CreateForm(FormData formData, string itemID, FormClosedDelegate onFormClosed, IReadOnlyDictionary<string, object> initVariables)
        {
            var retVal = new MiriTroFormPage(formData, itemID, onFormClosed, initVariables);
            if (!(await retVal.Initialize()))
            {
                retVal.Dispose();
                return null;
            }

            return retVal;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Steps run in a fixed order: panels must exist before CreateTabs and the after-init
        /// event, and tabs must exist before the first load so the active panel is known.
        /// </summary>
        private async Task<bool> Initialize()
        {
            // A form without panels cannot be shown, so it fails before any event is raised.
            if (FormData == null || FormData.Forms == null ||
                FormData.Forms.Panels == null || FormData.Forms.Panels.Length == 0)
                return false;

            // A before-init handler can veto the form by leaving false in its result.
            if (!(await InvokeFormLoadBeforeInit()))
                return false;

            // Falls back to the internal form name when no display name is given.
            Title = FormData.Forms.Display_Name ?? FormData.Forms.Form_Name;
            await CreatePanels();
            CreateTabs();

            // The after-init event runs once the panels exist, before their data is loaded.
            if (!(await InvokeFormLoadAfterInit()))
                return false;

            await LoadPanels(null, PanelLoadingSources.FormInit, true, true);
            // A handler may have closed the form during loading; the page is then reported as
            // failed instead of activated.
            if (_closing)
                return false;
            await OnTabSwitchingdAsync();
            OnTabSwitched();
            _initialized = true;
            return true;
        }

        /// <summary>
        /// Returns true when no handler is registered; otherwise the handler's boolean result
        /// decides, with true preset so a handler that sets nothing lets loading go on.
        /// </summary>
        private async Task<bool> InvokeFormLoadBeforeInit()
        {
            if (!MiriTroFormMembers.ContainsEvent(EventTypes.FormLoad_BeforeInit))
                return true;

            using var sw = StopWatch.Create("InvokeFormLoadBeforeInit");
            var retVal = true;
            await Helpers.InvokeUIAction(this, async () =>
            {
                using var context = new EventContext(this, InitVariables);
                context.Result.Set(true);

                try
                {
                    await MiriTroFormMembers.InvokeEvent(this, context, EventTypes.FormLoad_BeforeInit);
                }
                catch
                {
                    // The flag is cleared before rethrowing, so if InvokeUIAction absorbs the
                    // exception the method still reports failure.
                    retVal = false;
                    throw;
                }

                if (context.Result.TryGet(out bool crv))
                    retVal = crv;
            }, ProgressTypes.None);

            return retVal;
        }

        /// <summary>
        /// Works like InvokeFormLoadBeforeInit, but for the after-init event, once panels and tabs
        /// exist.
        /// </summary>
        private async Task<bool> InvokeFormLoadAfterInit()
        {
            if (!MiriTroFormMembers.ContainsEvent(EventTypes.FormLoad_AfterInit))
                return true;

            using var sw = StopWatch.Create("InvokeFormLoadAfterInit");
            var retVal = true;
            await Helpers.InvokeUIAction(this, async () =>
            {
                using var context = new EventContext(this, InitVariables);
                context.Result.Set(true);

                try
                {
                    await MiriTroFormMembers.InvokeEvent(this, context, EventTypes.FormLoad_AfterInit);
                }
                catch
                {
                    retVal = false;
                    throw;
                }

                if (context.Result.TryGet(out bool crv))
                    retVal = crv;
            }, ProgressTypes.None);

            return retVal;
        }

        /// <summary>
        /// Panel views are built on the main thread; each gets its position in
        /// FormData.Forms.Panels, so hidden panels leave gaps in the indices kept by Panels.
        /// </summary>
        private Task CreatePanels()
        {
            return Helpers.InvokeOnMainThread(() =>
            {
                var list = new List<IMiriTroPanel>();
                for (var index = 0; index < FormData.Forms.Panels.Length; index++)
                    if (FormData.Forms.Panels[index].Panel_Show_Tab)
                        list.Add(new MiriTroPanelView(this, index));

                _panels = list.ToArray();
            });
        }

        /// <summary>
        /// Tab i is built from Panels[i], and RefreshTabBadges and ActivePanel rely on this
        /// one-to-one order.
        /// </summary>
        private void CreateTabs()
        {
            var tabCollection = new TabCollection();
            for (var i = 0; i < Panels.Length; i++)
            {
                View panelView;
                // Panels without their own scrollable view are wrapped in a ScrollView, so each
                // tab scrolls exactly once.
                if (Panels[i].ContainsScrollableView())
                    panelView = Panels[i].ToView();
                else
                    panelView = new ScrollView
                    {
                        Content = Panels[i].ToView(),
                    };

                panelView.BackgroundColor = Color.Transparent;
                // Every panel view goes into column 0, row 1 of the main grid; row 0 is kept for
                // the tab bar.
                _mainGrid.Children.Add(panelView, 0, 1);
                tabCollection.Add(Panels[i].MiriTroPanelMembers.Panel.Panel_Name, Panels[i].MiriTroPanelMembers.Panel.Icon_Name, Panels[i].MiriTroPanelMembers.Panel.Show_RecordCount, panelView);
            }

            _tabBarSwitcher.AddTabs(tabCollection);

            // With a single panel the tabs are still registered, but no tab bar is shown.
            if (Panels.Length > 1)
                _mainGrid.Children.Add(_tabBarSwitcher, 0, 0);
        }

        /// <summary>
        /// Loads the newly chosen panel if it is still flagged, fetching only that panel and not
        /// updating other tabs' row counts.
        /// </summary>
        private async Task OnTabSwitchingdAsync()
        {
            if (ActivePanel == null)
                return;

            var progressMode = ProgressTypes.Delayed;
            // Progress is skipped when the form-load indicator is already up or nothing needs
            // loading, so no second indicator appears.
            if (_formLoadProgress != null || !ActivePanel.RequireLoading)
                progressMode = ProgressTypes.None;

            try
            {
                IsLoading = true;
                await Helpers.InvokeUIAction(this, async () =>
                {
                    RefreshShell();
                    if (ActivePanel.RequireLoading)
                        using (BeginProgress(true))
                        {
                            // The flag is cleared before the fetch so a second tab switch during
                            // the await does not load the same panel again.
                            ActivePanel.RequireLoading = false;
                            await _payloadManager.LoadFormPayload(null, PanelLoadingSources.FormTabSwitch, false, ActivePanelIndex);
                            RefreshShell();
                        }
                }, progressMode);
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void OnTabSwitched()
        {
            ActivePanel?.Activate();
        }

        /// <summary>
        /// panelIndex is checked against the full FormData panel list, and its tab position is
        /// found by matching PanelIndex; a hidden panel is not found and gives position -1.
        /// </summary>
        public void ActivatePanel(int panelIndex)
        {
            if (FormData == null || _tabBarSwitcher == null)
                return;
            if (panelIndex < 0)
                return;
            if (panelIndex >= FormData.Forms.Panels.Length)
                return;

            var activePanelIndex = Array.FindIndex(Panels, p => p.PanelIndex == panelIndex);
            _tabBarSwitcher.SelectedTab = activePanelIndex;
        }

        /// <summary>
        /// Sets a badge only on tabs whose panel asks for a record count, using 0 when RowCount has
        /// no value.
        /// </summary>
        public void RefreshTabBadges()
        {
            if (Panels == null || !Panels.Any())
                return;

            for (var i = 0; i < Panels.Length; i++)
                if (Panels[i].MiriTroPanelMembers.Panel.Show_RecordCount)
                    _tabBarSwitcher.SetTabRowCount(i, Panels[i].RowCount.GetValueOrDefault());
        }

        /// <summary>
        /// When a refresh was requested while the page was hidden, the panels are reloaded on
        /// reappearing and the form-load progress is released afterwards; otherwise it is released
        /// at once.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (_requireFormRefresh)
            {
                Helpers.InvokeUIAction(this, async () =>
                {
                    await LoadPanels(null, PanelLoadingSources.FormAppearing, false, true);
                    Helpers.Release(ref _formLoadProgress);
                }, ProgressTypes.Delayed);

                return;
            }

            Helpers.Release(ref _formLoadProgress);
        }

        /// <summary>
        /// All panels are flagged for loading, but only a refresh sent from this form loads at
        /// once; for any other sender the reload waits for OnAppearing.
        /// </summary>
        async Task IMiriTroForm.RefreshAsync(EventContext context, PanelLoadingSources panelLoadingSource)
        {
            if (_closing)
                return;
            // A refresh from this form is dropped when the same event is about to close it.
            if (ReferenceEquals(this, context.Sender.MiriTroForm) && context.IsCloseFormPending())
                return;

            _requireFormRefresh = true;
            foreach (var panel in Panels)
                panel.RequireLoading = true;
            if (ReferenceEquals(this, context.Sender.MiriTroForm))
                await RefreshPanelsAsync(context, panelLoadingSource, false, true);
        }

        private void SetPanelsRequireLoading(IEnumerable<IMiriTroPanel> panels, bool requireLoading)
        {
            foreach (var panel in panels)
                panel.RequireLoading = requireLoading;
        }

        /// <summary>
        /// Explicit interface entry point that forwards to the private RefreshPanelsAsync.
        /// </summary>
        Task IMiriTroForm.RefreshPanelsAsync(EventContext context, PanelLoadingSources panelLoadingSource, bool includeAutoLoad, bool updateOtherTabRowCount, params int[] panelIndices)
        {
            return RefreshPanelsAsync(context, panelLoadingSource, includeAutoLoad, updateOtherTabRowCount, panelIndices);
        }

        /// <summary>
        /// Resolves names through the sender's FindObject, dropping blank names and names with no
        /// object or ObjectId, then forwards the IDs; with none left, nothing is requested.
        /// </summary>
        async Task IMiriTroForm.RefreshObjectsAsync(EventContext context, bool includeAutoLoad, bool updateOtherTabRowCount, int panelIndex, params string[] objects)
        {
            var objectIDs = objects
                .Where(o => !string.IsNullOrWhiteSpace(o))
                .Select(o =>
                {
                    var obj = context.Sender.FindObject(o);
                    return new
                    {
                        objectName = o,
                        objectID = obj?.MiriTroObjectMembers?.ObjectId
                    };
                })
                .Where(a => a.objectID.HasValue)
                .Select(a => a.objectID.Value);
            if (!objectIDs.Any())
                return;

            await ((IMiriTroForm)this).RefreshObjectsAsync(context, includeAutoLoad, updateOtherTabRowCount, panelIndex, objectIDs.ToArray());
        }

        /// <summary>
        /// Fetches only the listed objects for the current item, with the sender panel's variables,
        /// and applies the returned payload.
        /// </summary>
        async Task IMiriTroForm.RefreshObjectsAsync(EventContext context, bool includeAutoLoad, bool updateOtherTabRowCount, int panelIndex, params int[] objects)
        {
            var payload = await WebFormServicesManager.Instance.GetObjectsPayload(objects, MiriTroForm.MiriTroFormMembers.ItemID.ToStringWithTableName(), null, MiriTroForm.GetPanelVariables(context));
            await MiriTroForm.ApplyObjectsPayload(payload);
        }

        /// <summary>
        /// Flags only panels whose PanelIndex is listed; a null or empty list flags none, so only
        /// panels already flagged are loaded.
        /// </summary>
        private Task RefreshPanelsAsync(EventContext context, PanelLoadingSources panelLoadingSource, bool includeAutoLoad, bool updateOtherTabRowCount, params int[] panelIndices)
        {
            SetPanelsRequireLoading(Panels.Where(panel => panelIndices?.Any() == true && panelIndices.Contains(panel.PanelIndex)), true);
            return LoadPanels(context, panelLoadingSource, includeAutoLoad, updateOtherTabRowCount);
        }

        /// <summary>
        /// Loads every flagged panel that is active, or auto-load when includeAutoLoad is set;
        /// other flagged panels wait until their tab is chosen.
        /// </summary>
        private async Task LoadPanels(EventContext context, PanelLoadingSources panelLoadingSource, bool includeAutoLoad, bool updateOtherTabRowCount)
        {
            if (_closing)
                return;

            _requireFormRefresh = false;
            IsLoading = true;
            try
            {
                await Helpers.InvokeOnMainThread(async () =>
                {
                    using (BeginProgress(true))
                    {
                        // Every load after the first saves the form before fetching, so pending
                        // edits are not lost to the new data.
                        if (panelLoadingSource != PanelLoadingSources.FormInit)
                            await FormManager.Instance.SaveForm(this, false);

                        var panelsToLoad = Panels.Where(panel =>
                        {
                            if (!panel.RequireLoading)
                                return false;
                            if (ActivePanelIndex == panel.PanelIndex)
                                return true;
                            if (includeAutoLoad && panel.MiriTroPanelMembers.Panel.Auto_Load)
                                return true;
                            return false;
                        }).ToArray();

                        await _payloadManager.LoadFormPayload(context, panelLoadingSource, updateOtherTabRowCount, panelsToLoad.Select(p => p.PanelIndex).ToArray());
                        // Flags are cleared only after the payload is applied, so a failed fetch
                        // leaves the panels flagged for the next load.
                        SetPanelsRequireLoading(panelsToLoad, false);
                        RefreshShell();
                    }
                });
            }
            finally
            {
                IsLoading = false;
            }
        }
        /// <summary>
        /// Also refreshes tab badges so row counts follow each reload.
        /// </summary>
        public override void RefreshShell()
        {
            base.RefreshShell();
            RefreshTabBadges();
        }

        /// <summary>
        /// The back button first steps back inside a tree view, then asks to confirm a cancel, and
        /// only then closes the form with its close event raised.
        /// </summary>
        protected override async Task<NavigateBackResult> OnPerformBackButtonPress(bool includeTreeView)
        {
            if (_closing)
                return NavigateBackResult.FormClosed;

            if (includeTreeView && await NavigateBackTreeView())
                return NavigateBackResult.TreeViewNavigated;

            if (!(await ConfirmClose()))
                return NavigateBackResult.Cancel;

            if (!await CloseAsync(null, null, true, true))
                return NavigateBackResult.Cancel;

            return NavigateBackResult.FormClosed;
        }

        /// <summary>
        /// Looks at the top page's form, not necessarily this one, and uses the first tree view in
        /// its active panel.
        /// </summary>
        private async Task<bool> NavigateBackTreeView()
        {
            var activeTreeView = NavigationHelper.GetTopPage<IMiriTroForm>()?.ActivePanel?.FindObjects()?.OfType<MiriTroTreeView>()?.FirstOrDefault();
            if (activeTreeView != null && await activeTreeView.NavigateBack())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only forms with CancelOnClose ask; answering Yes aborts the new item form, answering No
        /// keeps the form open.
        /// </summary>
        private async ValueTask<bool> ConfirmClose()
        {
            var retVal = true;
            if (MiriTroFormMembers?.CancelOnClose ?? false)
                await Helpers.InvokeUIAction(this, async () =>
                {
                    if (!await AlertManager.DisplayAlert(LocalizationManager.t("Cancel?"), LocalizationManager.t("Do you want to cancel?"), LocalizationManager.t("Yes"), LocalizationManager.t("No")))
                    {
                        retVal = false;
                    }
                    else
                    {
                        await FormManager.Instance.AbortNewItemForm(this);
                    }
                }, ProgressTypes.Delayed);
            return retVal;
        }

        /// <summary>
        /// The FormClose handler gets IsBackPressed, IsCancelled and CancelClose (preset false);
        /// setting CancelClose to true vetoes the close. With no handler registered the close goes
        /// ahead.
        /// </summary>
        private async Task<bool> RaiseCloseEvent(EventContext baseContext, bool backPressed)
        {
            var retVal = true;
            await Helpers.InvokeUIAction(this, async () =>
            {
                if (MiriTroFormMembers == null)
                    return;

                try
                {
                    if (!MiriTroFormMembers.ContainsEvent(EventTypes.FormClose))
                        return;
                    using var eventContext = new EventContext(this, baseContext);
                    eventContext.SetVariable("IsBackPressed", backPressed);
                    eventContext.SetVariable("IsCancelled", MiriTroFormMembers.CancelOnClose.ToString());
                    eventContext.SetVariable("CancelClose", false);
                    await MiriTroFormMembers.InvokeEvent(this, eventContext, EventTypes.FormClose);
                    if (eventContext.GetVariable<bool>("CancelClose", false))
                        retVal = false;
                }
                catch
                {
                    retVal = false;
                    throw;
                }
            }, ProgressTypes.Delayed);
            // A vetoed or failed close clears _closing so the form can be closed again later.
            if (!retVal)
                _closing = false;
            return retVal;
        }

        public Task<bool> CloseAsync(EventContext baseContext, object resultObject, bool raiseEvent)
        {
            return CloseAsync(baseContext, resultObject, raiseEvent, false);
        }

        /// <summary>
        /// A second call while closing returns true at once, but still replaces ResultObject.
        /// </summary>
        public async Task<bool> CloseAsync(EventContext baseContext, object resultObject, bool raiseEvent, bool isBackPressed)
        {
            ResultObject = resultObject;
            if (_closing)
                return true;
            _closing = true;
            if (raiseEvent)
            {
                if (!await RaiseCloseEvent(baseContext, isBackPressed))
                    return false;
            }

            // Checked again because RaiseCloseEvent clears the flag when the close is vetoed.
            if (!_closing)
                return false;
            if (!(await NavigationHelper.PopPageAsync(this)))
            {
                // Before initialization ends the flag stays set, so Initialize sees _closing and
                // reports failure.
                if (_initialized)
                    _closing = false;
                return false;
            }

            // The form counts as cancelled only when the close event was raised and CancelOnClose
            // is set.
            _onFormClosed?.Invoke(raiseEvent && MiriTroFormMembers.CancelOnClose, ResultObject);
            DependencyService.Get<IBarcodeScannerService>()?.Deactivate(this);
            DependencyService.Get<IRFIDScannerService>()?.Deactivate(this);
            return true;
        }

        protected override async Task OnProcessExtraContextMenuAsync(string menuOption)
        {
            // Matches the chosen menu text against the active panel's items and runs the first
            // match.
            var contextMenuItem = ActivePanel?.ContextMenuItems?.Where(c => c.Text == menuOption)?.FirstOrDefault();
            if (contextMenuItem != null)
            {
                await Helpers.InvokeUIAction(this, () => contextMenuItem.PerformClickAsync(this), ProgressTypes.Delayed);
            }
        }

        /// <summary>
        /// Offers the active panel's visible items, or none when no panel is active.
        /// </summary>
        protected override IEnumerable<ContextMenuInfo> GetExtraContextMenuOptions()
        {
            return ActivePanel?.ContextMenuItems?.Where(i => i.IsVisible)?.Select(i => new ContextMenuInfo(i)) ?? Enumerable.Empty<ContextMenuInfo>();
        }

        /// <summary>
        /// Collects variables only from the sender's panel, keyed by Panel_ID.
        /// </summary>
        public Dictionary<int, Dictionary<string, string>> GetPanelVariables(EventContext context)
        {
            return _payloadManager.GetPanelsVariables(context, new[] { context.Sender.MiriTroPanel });
        }

        public Task ApplyObjectsPayload(string payload)
        {
            return _payloadManager.ApplyPayload(payload);
        }

        /// <summary>
        /// Search for an object in the form based on its name.
        /// </summary>
        /// <param name="entity">Optional entity to start searching from</param>
        /// <param name="name">Required name of the object to search for.</param>
        /// <returns>Returns the first matching object or null if none are found.</returns>
        IMiriTroObject IMiriTroForm.FindObjectByName(IMiriTroEntity entity, string name)
        {
            var list = new List<IMiriTroPanel>();

            // If a sender context was provided, try to use its panel first.
            int panelId = entity?.MiriTroPanel?.MiriTroPanelMembers?.Panel.Panel_ID ?? 0;

            var panels = Panels;
            if (panels != null && panels.Length > 0)
                for (var index = 0; index < panels.Length; index++)
                {
                    var panel = panels[index];
                    // When the matching panel is already first, list.Count is 0 and it is simply
                    // added in place.
                    if (panelId > 0 && list.Count > 0
                        && panel != null && panel.MiriTroPanelMembers?.Panel?.Panel_ID == panelId)
                    {
                        list.Insert(0, panel);
                        continue;
                    }

                    list.Add(panel);
                }

            // For every used panel, try searching for it.
            foreach (var panel in list)
            {
                var retVal = panel.FindObject(name);
                if (retVal != null)
                    return retVal;
            }

            return null;
        }

        public IEnumerable<IMiriTroObject> FindObjects()
        {
            return Panels.SelectMany(p => p.FindObjects());
        }

        /// <summary>
        /// Releases child views and helpers before the base disposal.
        /// </summary>
        protected override void OnDisposed()
        {
            Helpers.ReleaseAll(ref _panels);
            Helpers.Release(ref _tabBarSwitcher);
            Helpers.Release(ref _mainGrid);
            Helpers.Release(ref _payloadManager);
            Helpers.Release(ref _formLoadProgress);
            base.OnDisposed();
        }

        public void SetCollapsed(string objectName, bool collapsed)
        {
            CollapsedObjects[objectName] = collapsed;
        }

        public bool IsCollapsed(string objectName)
        {
            return CollapsedObjects.TryGetValue(objectName, out var collapsed) && collapsed;
        }

        #endregion

        string IMiriTroForm.Title { get => Title; set => Title = value; }

        #region PayloadManager

        /// <summary>
        /// Turns server payloads into form, panel and object data for one page; it holds a
        /// reference back to the page until disposed.
        /// </summary>
        private class PayloadManager : IDisposable
        {
            #region Fields

            private MiriTroFormPage _miriTroFormPage;

            #endregion

            #region Constructor

            public PayloadManager(MiriTroFormPage miriTroFormPage)
            {
                _miriTroFormPage = miriTroFormPage;
            }

            #endregion

            #region Public Methods

            /// <summary>
            /// Order: the before-data event supplies the request's init variables, the payload is
            /// fetched for the given panel indices together with every panel's variables, it is
            /// applied, and then the after-data event runs.
            /// </summary>
            public async Task LoadFormPayload(Context context, PanelLoadingSources panelLoadingSource, bool updateOtherTabRowCount, params int[] panelIndices)
            {
                var initVariables = await RaiseFormLoadBeforeData(panelLoadingSource);
                var payload = await WebFormServicesManager.Instance.GetFormPayload(
                    _miriTroFormPage,
                    GetFormItemID(),
                    panelIndices,
                    initVariables,
                    GetPanelsVariables(context, _miriTroFormPage.Panels),
                    updateOtherTabRowCount);
                await ApplyPayload(payload);
                await RaiseFormLoadAfterData(panelLoadingSource);
            }

            /// <summary>
            /// Expects a JSON object such as
            /// {"FormPayloadData":{"ID":...},"PanelsPayloadData":[{"Panel_ID":1,"Data":...}],"ObjectsPayloadData":[{"Object_ID":5,"Data":...}]};
            /// a blank payload is ignored, while malformed JSON makes JObject.Parse throw.
            /// </summary>
            public async Task ApplyPayload(string payload)
            {
                if (string.IsNullOrWhiteSpace(payload))
                    return;

                JObject payloadData = JObject.Parse(payload);

                var context = new ConsumeDataContext(_miriTroFormPage, null);

                ApplyFormPayload(context, payloadData);
                ApplyPanelPayload(context, payloadData);
                // Object data is applied on the main thread, after the form item ID and panel
                // data.
                await Helpers.InvokeOnMainThread(() =>
                {
                    ApplyObjectsPayload(context, payloadData);
                });
            }

            /// <summary>
            /// Panels that return null variables are left out of the result.
            /// </summary>
            public Dictionary<int, Dictionary<string, string>> GetPanelsVariables(Context context, IMiriTroPanel[] panels)
            {
                var retVal = new Dictionary<int, Dictionary<string, string>>();
                foreach (var panel in panels)
                {
                    var variables = panel.GetVariables(context);
                    if (variables != null)
                        retVal.Add(panel.MiriTroPanelMembers.Panel.Panel_ID, variables);
                }

                return retVal;
            }

            #endregion

            #region Private Methods            

            /// <summary>
            /// New-item forms use the ID of the inserted item; other forms use ItemID with its
            /// table name, or null when there is none.
            /// </summary>
            private string GetFormItemID()
            {
                return _miriTroFormPage.MiriTroFormMembers.FormData.Forms.IsNewItemForm ? _miriTroFormPage.MiriTroFormMembers.FormData.Forms.NewItemForm_InsertedItemID : _miriTroFormPage.MiriTroFormMembers.ItemID?.ToStringWithTableName();
            }

            private static JObject GetFormPayloadData(JObject payloadData)
            {
                return payloadData?.Value<JObject>("FormPayloadData");
            }

            private static Dictionary<int, JToken> GetPanelPayloadData(JObject payloadData)
            {
                return GetPayloadData(payloadData, "PanelsPayloadData", "Panel_ID");
            }

            private static Dictionary<int, JToken> GetObjectsPayloadData(JObject payloadData)
            {
                return GetPayloadData(payloadData, "ObjectsPayloadData", "Object_ID");
            }

            /// <summary>
            /// Maps each array element's integer key to its "Data" token. Any failure, such as a
            /// duplicate key, yields null, and that whole section is then skipped.
            /// </summary>
            private static Dictionary<int, JToken> GetPayloadData(JObject payloadData, string name, string key)
            {
                try
                {
                    return payloadData.Value<JArray>(name)?.ToDictionary(o => o.Value<int>(key), o => o["Data"]);
                }
                catch
                {
                }

                return null;
            }

            /// <summary>
            /// Unlike the init events, this is raised without checking for a handler. IsRefreshed
            /// is false only on FormInit, and the handler's string variables become the init
            /// variables of the payload request.
            /// </summary>
            private async Task<Dictionary<string, string>> RaiseFormLoadBeforeData(PanelLoadingSources panelLoadingSource)
            {
                using var localContext = new EventContext(_miriTroFormPage, _miriTroFormPage.InitVariables);
                localContext.SetVariable("IsRefreshed", panelLoadingSource != PanelLoadingSources.FormInit);
                localContext.SetVariable("PanelLoadingSource", panelLoadingSource.ToString());
                await Helpers.InvokeUIAction(_miriTroFormPage, async () => { await _miriTroFormPage.MiriTroForm.MiriTroFormMembers.InvokeEvent(_miriTroFormPage, localContext, EventTypes.FormLoad_BeforeData); }, ProgressTypes.None);

                return localContext.GetStringVariables();
            }

            private Task RaiseFormLoadAfterData(PanelLoadingSources panelLoadingSource)
            {
                return Helpers.InvokeUIAction(_miriTroFormPage, async () =>
                {
                    using var localContext = new EventContext(_miriTroFormPage, _miriTroFormPage.InitVariables);
                    localContext.SetVariable("IsRefreshed", panelLoadingSource != PanelLoadingSources.FormInit);
                    localContext.SetVariable("PanelLoadingSource", panelLoadingSource.ToString());
                    await _miriTroFormPage.MiriTroFormMembers.InvokeEvent(_miriTroFormPage, localContext, EventTypes.FormLoad_AfterData);
                }, ProgressTypes.None);
            }

            /// <summary>
            /// Only the item ID is taken from the form section, so later requests refer to the item
            /// the server returned.
            /// </summary>
            private void ApplyFormPayload(Context context, JObject payloadData)
            {
                var formPayloadData = GetFormPayloadData(payloadData);
                if (formPayloadData == null || _miriTroFormPage?.MiriTroFormMembers == null)
                    return;

                _miriTroFormPage.MiriTroFormMembers.ItemID = formPayloadData["ID"].ToObject<DataID>();
            }

            /// <summary>
            /// Each panel consumes the entry whose key matches its Panel_ID; panels without an
            /// entry keep their data.
            /// </summary>
            private void ApplyPanelPayload(ConsumeDataContext context, JObject payloadData)
            {
                var panelPayloadData = GetPanelPayloadData(payloadData);
                if (panelPayloadData == null || _miriTroFormPage?.Panels == null)
                    return;

                foreach (var panel in _miriTroFormPage.Panels)
                    if (panelPayloadData.TryGetValue(panel.MiriTroPanelMembers.Panel.Panel_ID, out var data))
                        panel.ConsumeData(context, data);
            }

            /// <summary>
            /// Looks up every object on the page by ObjectId; payload entries for objects not on
            /// the page are ignored.
            /// </summary>
            private void ApplyObjectsPayload(ConsumeDataContext context, JObject payloadData)
            {
                var panelPayloadData = GetObjectsPayloadData(payloadData);
                if (panelPayloadData == null || _miriTroFormPage == null)
                    return;

                var objectsDictionary = _miriTroFormPage.FindObjects().ToDictionary(o => o.MiriTroObjectMembers.ObjectId, o => o);
                foreach (var dataKVP in panelPayloadData)
                    if (objectsDictionary.TryGetValue(dataKVP.Key, out var miriTroObject))
                        miriTroObject.ConsumeData(context, dataKVP.Value);
            }

            #endregion

            #region IDisposable Support

            /// <summary>
            /// Drops the page reference so the manager no longer keeps the page alive.
            /// </summary>
            public void Dispose()
            {
                _miriTroFormPage = null;
                GC.SuppressFinalize(this);
            }

            #endregion
        }

        #endregion
    }
}
