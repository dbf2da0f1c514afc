using System;
using VoidKingdoms.Accounts;

namespace VoidKingdoms.Account
{
    /// <summary>
    /// A labeled value attached to one account, such as a badge or ban.
    /// </summary>
    public interface IAccountClaim
    {
        DateTime DateCreated { get; }
        string Id { get; }
        /// <summary>
        /// An arbitrary subject of what the claim is about, for example "badge" or "ban".
        /// </summary>
        string Subject { get; }
        string Username { get; }
        string Value { get; }
    }
}
