/*
 * Marks, checks and clears a pending-save flag on an object.
 */
namespace MiriTro.Utilities
{
    public interface IMiriTroObjectSaveStatus
    {
        bool IsMarkToSave();

        void MarkToSave();

        void ClearMarkToSave();
    }
}
