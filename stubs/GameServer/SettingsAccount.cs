// Stand-in for the game's account service: an account read from the server stand-in's settings
// file. A sign-in service is not rebuilt here.
using System;
using VoidKingdoms.Accounts;

namespace GameServer
{
    public class SettingsAccount : IAccount
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Email { get; set; } = string.Empty;
        public bool IsAdmin { get; set; }
        public DateTime DateJoined { get; set; } = DateTime.UtcNow;
        public DateTime LastActive { get; set; } = DateTime.UtcNow;
        public bool IsSuperAdmin { get; set; }

        public void ResetEmail(string email) => Email = email;
        public void ResetLastActive(DateTime? lastActive = null) => LastActive = lastActive ?? DateTime.UtcNow;
        public void ResetPassword(string newPassword) => Password = newPassword;
        public bool VerifyPassword(string checkPassword) => checkPassword == Password;
    }
}
