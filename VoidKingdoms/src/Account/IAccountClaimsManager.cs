/*
 * Declares storage for claims attached to accounts. A claim is created from a username, subject
 * and value. Claims can be deleted by id, or by username with or without a subject, with an int
 * result. They can be checked for existence and fetched singly or as read-only lists filtered by
 * username, subject and value.
 */
using System.Collections.Generic;
using VoidKingdoms.Accounts;

namespace VoidKingdoms.Account
{
    public interface IAccountClaimsManager
    {
        IAccountClaim Create(string username, string subject, string value);

        int DeleteById(string id);
        int DeleteByUsername(string username);
        int DeleteByUsername(string username, string subject);

        bool Exists(string id);

        IAccountClaim Fetch(string username, string id);
        IAccountClaim Fetch(string id);

        IReadOnlyList<IAccountClaim> FetchAll(string username, string subject);
        IReadOnlyList<IAccountClaim> FetchAll(string username);
        IReadOnlyList<IAccountClaim> FetchAll(string username, string subject, string value);
        IReadOnlyList<IAccountClaim> FetchAllByValue(string subject, string value);
        IReadOnlyList<IAccountClaim> FetchAllByValue(string value);
    }
}
