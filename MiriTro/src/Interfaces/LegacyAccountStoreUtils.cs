/*
 * Converts an Account to and from a query-string-like text: __username__ first, then each property
 * as an escaped key=value pair, with pairs joined by &.
 */
using System.Collections.Generic;
using System.Text;
using MiriTro.Managers;

namespace MiriTro.Interfaces
{
    public static class LegacyAccountStoreUtils
    {
        public static string Serialize(this Account account)
        {
            var sb = new StringBuilder();
            // EscapeDataString encodes & and = inside names and values, so Deserialize can split
            // on them safely; e.g. user a b with property k set to v=1 gives
            // __username__=a%20b&k=v%3D1.
            sb.Append("__username__="); sb.Append(System.Uri.EscapeDataString(account.Username));
            foreach (KeyValuePair<string, string> p in account.Properties)
            {
                sb.Append("&"); sb.Append(System.Uri.EscapeDataString(p.Key)); sb.Append("="); sb.Append(System.Uri.EscapeDataString(p.Value));
            }

            return sb.ToString();
        }

        public static Account Deserialize(string serializedString)
        {
            var account = new Account();

            foreach (var part in serializedString.Split('&'))
            {
                var kv = part.Split('=');
                string key = System.Uri.UnescapeDataString(kv[0]);
                string value = kv.Length > 1 ? System.Uri.UnescapeDataString(kv[1]) : "";
                // Entries keyed __cookies__ are read but discarded, and a part with no = gets an
                // empty value.
                if (key == "__cookies__")
                {
                }
                else if (key == "__username__")
                {
                    account.Username = value;
                }
                else
                {
                    account.Properties[key] = value;
                }
            }
            return account;
        }
    }
}
