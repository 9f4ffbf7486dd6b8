/*
 * Contract for one panel of a form: object lookup, view creation, context menus, data consumption,
 * and the panel's index among the form's panels, which scopes refreshes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MiriTro.Enumerations;
using MiriTro.UI.Objects;
using MiriTro.Utilities;
using Xamarin.Forms;

namespace MiriTro.Interfaces
{
    public interface IMiriTroPanel : IMiriTroEntity
    {
        MiriTroPanelMembers MiriTroPanelMembers { get; }

        IMiriTroObject FindObject(string name);
        IEnumerable<IMiriTroObject> FindObjects();
        View ToView();
        bool ContainsScrollableView();
        void AddContextMenu(MiriTroContextMenuItem contextMenu);
        IEnumerable<MiriTroContextMenuItem> ContextMenuItems { get; }
        void ConsumeData(Context context, Newtonsoft.Json.Linq.JToken payloadData);
        int? RowCount { get; set; }
        bool RequireLoading { get; set; }
        IMiriTroTextBox DefaultFocusTextBox { get; }
        void Activate();
        int PanelIndex { get; }
        Dictionary<string, string> GetVariables(Context context);

        /// <summary>
        /// Hands the refresh to the owning form with a one-element index array naming this panel
        /// and false as the form's third argument; MiriTroForm must not be null.
        /// </summary>
        Task RefreshAsync(EventContext context, PanelLoadingSources panelLoadingSource, bool updateOtherTabRowCount)
            => this.MiriTroForm.RefreshPanelsAsync(context, panelLoadingSource, false, updateOtherTabRowCount, new[] { this.PanelIndex });

        /// <summary>
        /// Both overloads forward to the form with this panel's index, naming objects by string or
        /// by int; calling with no objects sends an empty array.
        /// </summary>
        Task RefreshObjectsAsync(EventContext context, bool updateOtherTabRowCount, params string[] objects)
            => this.MiriTroForm.RefreshObjectsAsync(context, false, updateOtherTabRowCount, this.PanelIndex, objects);
        Task RefreshObjectsAsync(EventContext context, bool updateOtherTabRowCount, params int[] objects)
            => this.MiriTroForm.RefreshObjectsAsync(context, false, updateOtherTabRowCount, this.PanelIndex, objects);
    }
}
