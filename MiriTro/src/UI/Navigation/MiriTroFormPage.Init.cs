/*
 * Builds the page's state before any content exists. It copies the init variables, takes a new
 * instance number, creates the two-row grid and tab switcher, and shows the grid under a load
 * progress.
 */
using System.Collections.Generic;
using System.Threading;
using MiriTro.ServerModels;
using Xamarin.Forms;

namespace MiriTro.UI.Navigation
{
    public partial class MiriTroFormPage
    {
        /// <summary>
        /// Row 0 of the grid holds the tab bar, row 1 the panel views. The load progress shown here
        /// is released once the page appears.
        /// </summary>
        private MiriTroFormPage(FormData formData, string itemID, FormClosedDelegate onFormClosed, IReadOnlyDictionary<string, object> initVariables)
        {
            _onFormClosed = onFormClosed;
            // The dictionary is copied, so later changes to the caller's dictionary don't reach
            // the page. A null argument gives an empty dictionary.
            InitVariables = initVariables == null ? new Dictionary<string, object>() : new Dictionary<string, object>(initVariables);
            CollapsedObjects = new Dictionary<string, bool>();
            MiriTroFormMembers = new MiriTroFormMembers(formData, itemID);
            // Interlocked gives each page a distinct number even when pages are built on different
            // threads.
            InstanceID = Interlocked.Increment(ref _nextInstanceID);
            _payloadManager = new PayloadManager(this);

            _mainGrid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            _tabBarSwitcher = new MiriTroTabBarSwitcher
            {
                OnTabSwitchingAsync = OnTabSwitchingdAsync,
                OnTabSwitched = OnTabSwitched
            };

            // The grid is set as the progress content before BeginProgress. The handle kept in
            // _formLoadProgress is what is later released.
            SetProgressContent(_mainGrid);
            _formLoadProgress = BeginProgress(false);
        }
    }
}
