/*
 * Panel load triggers, numbered implicitly 0 to 8, so reordering members changes their values.
 */
namespace MiriTro.Enumerations
{
    public enum PanelLoadingSources
    {
        FormInit,
        FormTabSwitch,
        FormAppearing,
        GridPullDown,
        ProcedureRefreshAllPanels,
        ProcedureRefreshPanelByIndex,
        ProcedureRefreshPanel,
        PushNotifications,
        HandlerRefreshAllPanels
    }
}
