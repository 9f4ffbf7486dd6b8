/*
 * Contract with one hook, InitializeAfterLogin, that takes and returns nothing.
 */
namespace MiriTro.Interfaces
{
    public interface IAppInitializer
    {
        void InitializeAfterLogin();
    }
}
