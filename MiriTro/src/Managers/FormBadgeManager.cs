/*
 * Caches badge counts per form name, filled from the web service or set locally. Every read and
 * write takes the shared lock with a try-lock instead of waiting, so a call that finds it busy
 * does nothing: setters drop their value and GetBadgeValue returns 0. Init drops the instance so
 * the next Instance access starts with an empty cache.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MiriTro.Managers.Web;

namespace MiriTro.Managers
{
    public class FormBadgeManager
    {
        #region Singleton Implementation

        private static FormBadgeManager _instance;

        public static FormBadgeManager Instance => _instance ?? (_instance = new FormBadgeManager());

        /// <summary>
        /// Keys compare case-insensitively under the current culture, so "Orders" and "orders"
        /// share one entry.
        /// </summary>
        private readonly Dictionary<string, int> _badgeValues = new Dictionary<string, int>(StringComparer.CurrentCultureIgnoreCase);
        private readonly ISyncLock BadgeLock = ISyncLock.CreateLock();
        
        private FormBadgeManager()
        {
        }
        
        #endregion

        public async Task DownloadBadgesAsync()
        {
            // A second download started while one is running returns at once.
            if (!await BadgeLock.TryLockAsync())
                return;

            try
            {
                if (!SessionManager.Instance.IsLoggedIn)
                    return;

                var badgeValues = await WebFormServicesManager.Instance.GetFormBadges();
                // doLock is false because this method already holds the lock; the public overload
                // would try to take it again. Values are merged, so forms missing from the
                // response keep their old counts.
                SetBadgeValues(badgeValues, false);
            }
            finally
            {
                BadgeLock.UnLock();
            }
        }

        public void SetBadgeValue(string formName, int badgeValue)
        {
            // If the lock is busy the new value is silently lost.
            if (!BadgeLock.TryLock())
                return;

            try
            {
                _badgeValues[formName] = badgeValue;
            }
            finally
            {
                BadgeLock.UnLock();
            }
        }

        public void SetBadgeValues(Dictionary<string, int> badgeValues)
        {
            SetBadgeValues(badgeValues, true);
        }

        private void SetBadgeValues(Dictionary<string, int> badgeValues, bool doLock)
        {
            if (doLock && !BadgeLock.TryLock())
                return;

            try
            {
                // A null dictionary changes nothing, and the finally block still releases a lock
                // taken here.
                if (badgeValues == null)
                    return;

                foreach (var badgeValue in badgeValues)
                    _badgeValues[badgeValue.Key] = badgeValue.Value;
            }
            finally
            {
                if (doLock)
                    BadgeLock.UnLock();
            }
        }

        public int GetBadgeValue(string formName)
        {
            int badgeValue = 0;
            if (BadgeLock.TryLock())
            {
                try
                {
                    // TryGetValue leaves badgeValue at 0 for an unknown form, the same as when the
                    // lock is busy.
                    _badgeValues.TryGetValue(formName, out badgeValue);
                }
                finally
                {
                    BadgeLock.UnLock();
                }
            }
            return badgeValue;
        }

        public static void Init()
        {
            _instance = null;
        }
    }
}
