using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.ServerModels;
using Xamarin.Forms;

[assembly: Dependency(typeof(ZalreBex.Droid.Services.LegacyAccountStore))]
namespace ZalreBex.Droid.Services
{
    /// <summary>
    /// The account store of app versions before secure storage: one serialized account a line,
    /// a file for each service, in the app's folder. A device that never had those versions has
    /// no such file, and so no accounts to migrate.
    /// </summary>
    public class LegacyAccountStore : ILegacyAccountStore
    {
        private static string GetFileName(AccountStoreServiceID accountStoreServiceID) =>
            Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Accounts." + accountStoreServiceID.ID);

        public IEnumerable<Account> FindAccountsForService(AccountStoreServiceID accountStoreServiceID)
        {
            var fileName = GetFileName(accountStoreServiceID);
            if (!File.Exists(fileName))
                return Enumerable.Empty<Account>();

            return File.ReadAllLines(fileName)
                .Where(line => !string.IsNullOrWhiteSpace(line))
                .Select(LegacyAccountStoreUtils.Deserialize)
                .ToArray();
        }

        public void Delete(Account account, AccountStoreServiceID accountStoreServiceID)
        {
            var fileName = GetFileName(accountStoreServiceID);
            var remaining = FindAccountsForService(accountStoreServiceID).Where(a => a.Username != account.Username).ToArray();
            if (remaining.Length == 0)
                File.Delete(fileName);
            else
                File.WriteAllLines(fileName, remaining.Select(a => a.Serialize()));
        }
    }
}
