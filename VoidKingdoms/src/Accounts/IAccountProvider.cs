/*
 * Declares how accounts are checked for, listed, fetched, stored, created from username, password
 * and email, and deleted by username.
 */
using System.Collections.Generic;

namespace VoidKingdoms.Accounts
{
    public interface IAccountProvider
    {
        bool Exists(string username);
        List<IAccount> FetchAll();
        IAccount Fetch(string username);
        void Store(IAccount account);
        IAccount CreateAccount(string username, string password, string email);
        int DeleteByUsername(string username);
    }
}
