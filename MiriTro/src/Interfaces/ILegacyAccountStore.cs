/*
 * Finds and deletes stored accounts, each call scoped to one AccountStoreServiceID.
 */
using System.Collections.Generic;
using MiriTro.Managers;
using MiriTro.ServerModels;

namespace MiriTro.Interfaces
{
    public interface ILegacyAccountStore
    {
        IEnumerable<Account> FindAccountsForService(AccountStoreServiceID accountStoreServiceID);
        void Delete(Account account, AccountStoreServiceID accountStoreServiceID);
    }
}
