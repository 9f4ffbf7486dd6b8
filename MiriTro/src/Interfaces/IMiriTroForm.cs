using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MiriTro.Enumerations;
using MiriTro.Utilities;

namespace MiriTro.Interfaces
{
    /// <summary>
    /// Panel indices used here count all panels, visible or not, unlike ActivePanel.
    /// </summary>
    public interface IMiriTroForm : IMiriTroPage, IMiriTroEntity
    {
        int InstanceID { get; }

        MiriTroFormMembers MiriTroFormMembers { get; }

        string Title { get; set; }

        VariableScope Variables { get; }

        IMiriTroPanel[] Panels { get; }

        object ResultObject { get; }

        /// <summary>
        /// Should only be used in the procedure code, because this is not the true active panel index, it doesn't take
        /// in consideration the visibility of the panels
        /// </summary>
        [Obsolete("Should only be used in the procedure code, because this is not the true active panel index, it doesn't take " +
            "in consideration the visibility of the panels")]
        int ActivePanelIndex { get; }
        IMiriTroPanel ActivePanel { get; }

        bool WasSaved { get; set; }

        /// <summary>
        /// Should only be used in the procedure code, because this is not the true active panel index, it doesn't take
        /// in consideration the visibility of the panels
        /// </summary>
        [Obsolete("Should only be used in the procedure code, because this is not the true active panel index, it doesn't take " +
            "in consideration the visibility of the panels")]
        void ActivatePanel(int panelIndex);

        Task RefreshAsync(EventContext context, PanelLoadingSources panelLoadingSource);

        /// <summary>
        /// updateOtherTabRowCount also refreshes badge counts of panels not being reloaded.
        /// </summary>
        Task RefreshPanelsAsync(EventContext context, PanelLoadingSources panelLoadingSource, bool includeAutoLoad, bool updateOtherTabRowCount, params int[] panelIndices);

        Task RefreshObjectsAsync(EventContext context, bool includeAutoLoad, bool updateOtherTabRowCount, int panelIndex, params string[] objects);

        Task RefreshObjectsAsync(EventContext context, bool includeAutoLoad, bool updateOtherTabRowCount, int panelIndex, params int[] objects);

        void RefreshTabBadges();

        IMiriTroObject FindObjectByName(IMiriTroEntity entity, string name);

        IEnumerable<IMiriTroObject> FindObjects();

        Task<bool> CloseAsync(EventContext baseContext, object resultObject, bool raiseEvent);

        /// <summary>
        /// Payload is a serialised string applied to the form's objects.
        /// </summary>
        Task ApplyObjectsPayload(string payload);

        Dictionary<int, Dictionary<string, string>> GetPanelVariables(EventContext context);

        void SetCollapsed(string objectName, bool collapsed);

        bool IsCollapsed(string objectName);

        bool IsLoading { get; }
    }
}
