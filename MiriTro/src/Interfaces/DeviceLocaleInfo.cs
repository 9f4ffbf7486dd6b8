/*
 * Splits a locale name such as en_US or en-US into language and country codes, then compares,
 * hashes and prints locales by those codes, ignoring case.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace MiriTro.Interfaces
{
    [DebuggerDisplay("{ToString()}")]
    public class DeviceLocaleInfo
    {
        public string NativeName { get; private set; }
        public string LanguageCode { get; private set; }
        public string CountryCode { get; private set; }
        public bool IsEmpty { get; private set; }

        public DeviceLocaleInfo(string nativeName)
        {
            NativeName = nativeName;
            // Either underscore or hyphen separates the parts, and parts after the second are
            // dropped, so en_US_POSIX gives en and US; an empty name gives one empty part, leaving
            // both codes empty and IsEmpty true.
            var codeParts = Regex.Split(nativeName, "_|-");
            LanguageCode = codeParts.FirstOrDefault()?.Trim() ?? string.Empty;
            CountryCode = codeParts.Skip(1).FirstOrDefault()?.Trim() ?? string.Empty;

            IsEmpty = string.IsNullOrEmpty(LanguageCode);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is DeviceLocaleInfo cultureInfo)) return false;
            // NativeName and the separator are ignored, so en_US and EN-us are equal.
            if (!string.Equals(cultureInfo.LanguageCode, this.LanguageCode, StringComparison.OrdinalIgnoreCase)) return false;
            if (!string.Equals(cultureInfo.CountryCode, this.CountryCode, StringComparison.OrdinalIgnoreCase)) return false;
            return true;
        }

        public override int GetHashCode()
        {
            // Lowercasing keeps the hash in step with the case-insensitive Equals; en_US and EN-us
            // both hash as en-us.
            return this.ToString().ToLower().GetHashCode();
        }

        public override string ToString()
        {
            var ret = LanguageCode;
            // With no country only the language is returned, e.g. fr.
            if (!string.IsNullOrWhiteSpace(this.CountryCode))
            {
                ret += $"-{this.CountryCode}";
            }

            return ret;
        }

        public bool IsLanguage(string languageCode)
        {
            return string.Equals(this.LanguageCode, languageCode, StringComparison.OrdinalIgnoreCase);
        }
    }
}
