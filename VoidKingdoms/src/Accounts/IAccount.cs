using System;

namespace VoidKingdoms.Accounts
{
    public interface IAccount
    {
        string Username { get; set; }
        string Email { get; set; }

        /// <summary>
        /// Admins get access to the Admin Portal and other benefits.
        /// </summary>
        bool IsAdmin { get; set; }

        DateTime DateJoined { get; set; }

        /// <summary>
        /// Time stamp that gets updated when logged in or sending commands, for checking for orphaned accounts.
        /// </summary>
        DateTime LastActive { get; set; }

        /// <summary>
        /// Super admins can change the admin status of other accounts.
        /// </summary>
        bool IsSuperAdmin { get; set; }

        void ResetEmail(string email);
        void ResetLastActive(DateTime? lastActive = null);
        void ResetPassword(string newPassword);
        bool VerifyPassword(string checkPassword);
    }
}
