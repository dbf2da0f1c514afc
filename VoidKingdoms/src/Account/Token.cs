using System;

namespace VoidKingdoms.Account
{
    [Serializable]
    public class Token
    {
        public string Key;
        public string Name;

        /// <summary>
        /// The date/time that the token is valid until, in <see cref="DateTime.Ticks"/>, stored as UTC time.
        /// Use <see cref="IsExpired"/> to check expiry status.
        /// </summary>
        public long? Expires;

        /// <summary>
        /// A token with no Expires never expires; one expiring exactly at the current tick counts
        /// as expired.
        /// </summary>
        public bool IsExpired() =>
            Expires.HasValue &&
            Expires.Value <= DateTime.UtcNow.Ticks;

        /// <summary>
        /// Only Key is hashed and Equals is not overridden, so equal keys do not make tokens equal.
        /// </summary>
        public override int GetHashCode() => (Key ?? string.Empty).GetHashCode();
    }
}
