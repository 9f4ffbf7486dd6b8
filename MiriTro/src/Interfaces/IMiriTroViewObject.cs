/*
 * View object that can hold child objects and take focus.
 */
namespace MiriTro.Interfaces
{
    public interface IMiriTroViewObject : IMiriTroObject
    {
        void AddChildObject(IMiriTroObject childObject);
        void SetFocus();
    }
}
