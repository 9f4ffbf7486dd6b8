/*
 * Runs the subclass's OnInitializeAfterLogin at most once per instance. The flag is set before the
 * call, so an initializer that throws is logged and never retried.
 */
using System;
using MiriTro.Interfaces;
using MiriTro.Managers;

namespace ZalreBex.Shared.Services
{
    public abstract class AppInitializer : IAppInitializer
    {
        private bool _initialized;
        protected abstract void OnInitializeAfterLogin();

        public void InitializeAfterLogin()
        {
            try
            {
                // The first time the user-interface is created
                if (_initialized)
                    return;

                _initialized = true;
                OnInitializeAfterLogin();
            }
            catch (Exception ex)
            {
                LogManager.Error(ex, "AppInitializer.InitializeAfterLogin", true);
            }
        }
    }
}
