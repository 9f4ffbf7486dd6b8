/*
 * Stores lists of accounts in Xamarin.Essentials SecureStorage as one JSON array per service ID
 * string. Every read through FindAccountsForService first runs a one-time migration that copies
 * accounts from a legacy store, obtained via DependencyService, into that array. Because of this,
 * Save and Delete see migrated accounts, since both read, change and rewrite the whole list.
 * Accounts are keyed by Username: saving replaces any entry with the same name, and deleting
 * removes every entry with that name. AccountStoreServiceID limits service keys to its declared
 * static instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiriTro.Interfaces;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MiriTro.Managers
{
    /// <summary>
    /// The private constructor means the only IDs are the static fields below; each ID string is
    /// also used directly as the SecureStorage key.
    /// </summary>
    public class AccountStoreServiceID
    {
        public string ID { get; private set; }

        private AccountStoreServiceID(string id)
        {
            this.ID = id;
        }

        /// <summary>
        /// Uses reflection over the public fields declared on this type, which are Accounts and
        /// DeviceID, so adding a new public static ID field includes it automatically; GetFields
        /// does not guarantee any order.
        /// </summary>
        public static IEnumerable<AccountStoreServiceID> GetAll()
        {
            var ret = new List<AccountStoreServiceID>();
            var type = typeof(AccountStoreServiceID);
            foreach (var fi in type.GetFields())
            {
                // Skips fields inherited from base types.
                if (fi.DeclaringType == type)
                {
                    ret.Add(fi.GetValue(null) as AccountStoreServiceID);
                }
            }
            return ret;
        }

        /// <summary>
        /// The string is used verbatim as the storage key and inside the migration flag key, so
        /// changing it leaves data saved under the old key unreachable.
        /// </summary>
        public static readonly AccountStoreServiceID Accounts = new AccountStoreServiceID("PelnoLix.MiriTro");

        public static readonly AccountStoreServiceID DeviceID = new AccountStoreServiceID("PelnoLix.MiriTro.DeviceID");
    }

    public class Account
    {
        /// <summary>
        /// Gets or sets the username associated with the account.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Gets the properties associated with the account.
        /// </summary>
        /// <value>The properties associated with the account.</value>
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="T:XamarinAuth.Account"/> class.
        /// </summary>
        public Account()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:XamarinAuth.Account"/> class.
        /// </summary>
        /// <param name="username">The username.</param>
        public Account(string username)
        {
            this.Username = username;
        }
    }

    /// <summary>
    /// Uses ISecureStorage to store and retrieve accounts.
    /// </summary>
    public class SecureStorageAccountStore
    {
        /// <summary>
        /// Reads, changes and rewrites the whole array: it removes any account with the same
        /// Username and appends the new one, so the saved account moves to the end; for example,
        /// stored [a, b] followed by saving a new a gives [b, a].
        /// </summary>
        public static async Task Save(Account account, AccountStoreServiceID accountStoreServiceID, CancellationToken cancellationToken = default)
        {
            var accounts = await FindAccountsForService(accountStoreServiceID, cancellationToken);
            accounts.RemoveAll(a => a.Username == account.Username);
            accounts.Add(account);
            var serializedArray = JsonConvert.SerializeObject(accounts);
            await SecureStorage.SetAsync(accountStoreServiceID.ID, serializedArray);
        }

        /// <summary>
        /// Matches only by Username and ignores the account's other fields; deleting a name that is
        /// absent still rewrites the unchanged array.
        /// </summary>
        public static async Task Delete(Account account, AccountStoreServiceID accountStoreServiceID, CancellationToken cancellationToken = default)
        {
            var accounts = await FindAccountsForService(accountStoreServiceID, cancellationToken);
            accounts.RemoveAll(a => a.Username == account.Username);

            var serializedArray = JsonConvert.SerializeObject(accounts);
            await SecureStorage.SetAsync(accountStoreServiceID.ID, serializedArray);
        }

        /// <summary>
        /// Migration runs on every call, but after the first run it stops at the flag check.
        /// </summary>
        public static async Task<List<Account>> FindAccountsForService(AccountStoreServiceID accountStoreServiceID, CancellationToken cancellationToken = default)
        {
            await MigrateAllAccountsAsync(accountStoreServiceID, cancellationToken);
            var ret = await QueryAccountsForServiceAsync(accountStoreServiceID, cancellationToken);
            return ret;
        }

        /// <summary>
        /// A missing, blank or unparsable stored value yields an empty list instead of an
        /// exception.
        /// </summary>
        public static async Task<List<Account>> QueryAccountsForServiceAsync(AccountStoreServiceID accountStoreServiceID, CancellationToken cancellationToken)
        {
            var serializedArray = await SecureStorage.GetAsync(accountStoreServiceID.ID);
            try
            {
                if (!string.IsNullOrWhiteSpace(serializedArray))
                {
                    return JsonConvert.DeserializeObject<List<Account>>(serializedArray);
                }
            }
            catch
            { }
            return new List<Account>();
        }

        /// <summary>
        /// The per-service flag key is a fixed prefix plus the service ID string.
        /// </summary>
        static async Task MigrateAllAccountsAsync(AccountStoreServiceID accountStoreServiceID, CancellationToken cancellationToken)
        {
            try
            {
                // If we already migrated this bucket, return empty
                if (await SecureStorage.GetAsync($"XamarinAuthAccountStoreMigrated{accountStoreServiceID.ID}") == "1")
                {
                    return;
                }

                // Mark as migrated, so we don't retry this in the future
                await SecureStorage.SetAsync($"XamarinAuthAccountStoreMigrated{accountStoreServiceID.ID}", "1");

                var legacyAccountStore = DependencyService.Get<ILegacyAccountStore>();
                if (legacyAccountStore == null)
                {
                    return;
                }

                // Attempt to fetch legacy data
                var legacyAccounts = legacyAccountStore.FindAccountsForService(accountStoreServiceID).Where(i => !string.IsNullOrWhiteSpace(i.Username)).ToArray();

                // If we have no legacy keychain data, return empty
                if (!legacyAccounts.Any())
                {
                    return;
                }

                // Fetch out the SecureStorageAccounts
                var accounts = await QueryAccountsForServiceAsync(accountStoreServiceID, cancellationToken);

                // Merge the legacy and secure storage data
                foreach (var legacyAccount in legacyAccounts)
                {
                    // Existing secure-storage entries win, so a legacy account is added only when
                    // no stored account has the same username.
                    if (!accounts.Any(i => i.Username == legacyAccount.Username))
                    {
                        accounts.Add(legacyAccount);
                    }
                }

                // Write new bucket
                var serializedArray = JsonConvert.SerializeObject(accounts);
                await SecureStorage.SetAsync(accountStoreServiceID.ID, serializedArray);

                // Try to delete all the old keychain data
                foreach (var legacyAccount in legacyAccounts)
                {
                    legacyAccountStore.Delete(legacyAccount, accountStoreServiceID);
                }
            }
            catch
            { }
        }
    }
}
