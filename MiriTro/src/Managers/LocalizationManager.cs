/*
 * Manages the active translation language and the culture derived from it. A language passed to
 * LoadLanguage becomes the table used by the string extension t. It also sets the process-wide
 * culture from a matching device locale, and is saved as JSON in a cache entry named after the
 * language, with that name kept in settings. LoadLastUsedLanguage reads the saved JSON back at
 * startup. Whenever no language or no matching entry exists, t returns the original text, so
 * untranslated strings still display.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using MiriTro.Interfaces;
using MiriTro.ServerModels;
using Xamarin.Forms;

namespace MiriTro.Managers
{
    public static class LocalizationManager
    {
        #region Caches

        private static LocalizationCacheManager _localizationCacheManager;

        /// <summary>
        /// Creates the cache manager on first use and reuses it for every later call.
        /// </summary>
        private static LocalizationCacheManager GetLocalizationCacheManager()
        {
            if (_localizationCacheManager == null)
            {
                _localizationCacheManager = new LocalizationCacheManager();
            }

            return _localizationCacheManager;
        }

        private class LocalizationCacheManager : Caching.CacheManager
        {
            public LocalizationCacheManager() : base("Localizations", int.MaxValue, false) { }

            public Task<string> GetTranslationAsync(string languageName, CancellationToken cancellationToken)
            {
                // Each language is its own entry named after it with a .json suffix; a language
                // named Deutsch is stored as Deutsch.json.
                return GetTextAsync(languageName + ".json", cancellationToken);
            }

            public Task SetTranslationAsync(string languageName, string content, CancellationToken cancellationToken)
            {
                return SetAsync(languageName + ".json", content, cancellationToken);
            }
        }

        #endregion

        #region Language

        private static Language _language;

        /// <summary>
        /// Treats the text as a key into the loaded language's Strings. For example, "Save".t()
        /// returns the stored translation of "Save" if one exists, and "Save" unchanged otherwise,
        /// including before any language has loaded.
        /// </summary>
        public static string t(this string text)
        {
            if (_language == null || _language.Strings == null)
            {
                return text;
            }

            if (!_language.Strings.TryGetValue(text, out string translatedText))
            {
                translatedText = text;
            }

            return translatedText;
        }

        private static bool _loaded;

        public static async Task LoadLastUsedLanguage(CancellationToken cancellationToken = default)
        {
            try
            {
                // _loaded is set before reading, so only the first call tries, even when that
                // attempt fails or the setting is empty.
                if (_loaded)
                {
                    return;
                }

                _loaded = true;

                if (!string.IsNullOrWhiteSpace(SettingsManager.LastUsedLanguage.Value))
                {
                    // Restores only the translation table; unlike LoadLanguage it leaves the
                    // culture alone. Any failure is logged and leaves _language null, so t returns
                    // text unchanged.
                    _language = JsonConvert.DeserializeObject<ServerModels.Language>(await GetLocalizationCacheManager().GetTranslationAsync(SettingsManager.LastUsedLanguage.Value, cancellationToken));
                }
            }
            catch (Exception ex)
            {
                LogManager.Error(ex, "Error loading language");
                _language = null;
            }
        }

        public static async Task LoadLanguage(Language language, CancellationToken cancellationToken = default)
        {
            try
            {
                // Table and culture change before saving, so a failed save is logged but the new
                // language stays active for this session.
                _language = language;
                ChangeCulture(language);

                if (language == null)
                {
                    // An empty setting makes the next LoadLastUsedLanguage skip loading.
                    SettingsManager.LastUsedLanguage.Value = "";
                    await GetLocalizationCacheManager().SetTranslationAsync(language?.Name, null, cancellationToken);
                }
                else
                {
                    SettingsManager.LastUsedLanguage.Value = language.Name;
                    await GetLocalizationCacheManager().SetTranslationAsync(language.Name, JsonConvert.SerializeObject(language), cancellationToken);
                }
            }
            catch (Exception ex)
            {
                LogManager.Error(ex, "Error loading language");
            }
        }

        public static DeviceLocaleInfo CurrentDeviceLocale { get; private set; }
        public static CultureInfo CurrentCultureInfo { get; private set; }

        private static void ChangeCulture(Language language)
        {
            CultureInfo CreateCultureInfo()
            {
                if (CurrentDeviceLocale == null)
                {
                    return null;
                }

                try
                {
                    // First tries the locale's string form as a culture name. If that is rejected,
                    // it falls back to a culture assembled from the locale's parts.
                    return new CultureInfo(CurrentDeviceLocale.ToString());
                }
                catch
                {
                    // Device Locale can be invalid if initialization of IDevice was made too early in the initialization flow
                    return CreateSpecificCultureInfo();
                }
            }

            CultureInfo CreateSpecificCultureInfo()
            {
                if (CurrentDeviceLocale == null)
                {
                    return null;
                }

                try
                {
                    var cultureInfoFromLanguaue = new CultureInfo(CurrentDeviceLocale.LanguageCode);
                    // Starts from the culture named by the country code, then copies over day
                    // names, month names and AM/PM markers from the culture named by the language
                    // code. Any failure is logged and returns null, leaving the culture unchanged.
                    var cultureInfo = new CultureInfo(CurrentDeviceLocale.CountryCode)
                    {
                        DateTimeFormat =
                        {
                            DayNames = cultureInfoFromLanguaue.DateTimeFormat.DayNames,
                            AbbreviatedDayNames = cultureInfoFromLanguaue.DateTimeFormat.AbbreviatedDayNames,
                            ShortestDayNames = cultureInfoFromLanguaue.DateTimeFormat.ShortestDayNames,
                            MonthNames = cultureInfoFromLanguaue.DateTimeFormat.MonthNames,
                            AbbreviatedMonthNames = cultureInfoFromLanguaue.DateTimeFormat.AbbreviatedMonthNames,
                            MonthGenitiveNames = cultureInfoFromLanguaue.DateTimeFormat.MonthGenitiveNames,
                            AbbreviatedMonthGenitiveNames = cultureInfoFromLanguaue.DateTimeFormat.AbbreviatedMonthGenitiveNames,
                            PMDesignator = cultureInfoFromLanguaue.DateTimeFormat.PMDesignator,
                            AMDesignator = cultureInfoFromLanguaue.DateTimeFormat.AMDesignator
                        }
                    };
                    return cultureInfo;
                }
                catch (Exception ex)
                {
                    LogManager.Error(ex, "CreateSpecificCultureInfo");
                    return null;
                }
            }

            var deviceService = DependencyService.Get<IDevice>();

            void InitCurrentDeviceLocale()
            {
                // A null language falls back to code "en" inside FindDeviceLocale. A found locale
                // is also pushed to the device service; if none is found, CurrentDeviceLocale
                // becomes null and the culture step does nothing.
                CurrentDeviceLocale = FindDeviceLocale(language?.Code);

                if (CurrentDeviceLocale != null)
                {
                    deviceService.SetDeviceLocale(CurrentDeviceLocale);
                }
            }

            DeviceLocaleInfo FindDeviceLocale(string languageCode)
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(languageCode))
                    {
                        languageCode = "en";
                    }

                    // Preference order: the device's current locale if IsLanguage accepts the
                    // code, then the first available locale that does, then the first available
                    // locale of any language. Example: for "fr" on a device set to English with
                    // English and French locales available, the French one is chosen.
                    var devlocaleInfo = deviceService?.GetCurrentDeviceLocale();

                    if (devlocaleInfo?.IsLanguage(languageCode) == true)
                    {
                        return devlocaleInfo;
                    }

                    var deviceLocales = deviceService?.GetAvailableDeviceLocales()?.ToArray();
                    if (deviceLocales?.Any() == true)
                    {

                        foreach (var locale in deviceLocales)
                        {
                            if (locale.IsLanguage(languageCode))
                            {
                                return locale;
                            }
                        }

                        return deviceLocales?.FirstOrDefault();
                    }
                }
                catch (Exception ex)
                {
                    // Errors from the device service are logged and treated as no locale found.
                    LogManager.Error(ex, "FindDeviceLocale");
                }
                return null;
            }

            // When CreateCultureInfo returns null, the culture is left as it is. The time format
            // follows the device's 12- or 24-hour setting, for example 3:05 PM against 15:05.
            void InitCurrentCultureInfo()
            {
                var cultureInfo = CreateCultureInfo();
                if (cultureInfo == null)
                    return;

                if (deviceService.IsTime12)
                {
                    cultureInfo.DateTimeFormat.ShortTimePattern = "h:mm tt";
                    cultureInfo.DateTimeFormat.LongTimePattern = "h:mm:ss tt";
                }
                else
                {
                    cultureInfo.DateTimeFormat.ShortTimePattern = "H:mm";
                    cultureInfo.DateTimeFormat.LongTimePattern = "H:mm:ss";
                }

                // Setting the default thread cultures too means threads started later use this
                // culture, not only the current thread.
                CultureInfo.CurrentCulture = cultureInfo;
                CultureInfo.CurrentUICulture = cultureInfo;
                CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
                CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
                CurrentCultureInfo = cultureInfo;
            }

            // This must run before InitCurrentCultureInfo, since CreateCultureInfo reads the
            // CurrentDeviceLocale set here.
            InitCurrentDeviceLocale();
            InitCurrentCultureInfo();
        }

        #endregion

        public static long GetCacheSize()
        {
            return GetLocalizationCacheManager().GetCacheSize();
        }

        public static void Clear()
        {
            // Affects only the cached translation files; the loaded _language and the saved
            // setting are untouched.
            GetLocalizationCacheManager().Clear();
        }
    }
}
