using System;
using System.Security.Cryptography;
using System.Text;

namespace VelroLor.Edm.Helpers
{
    /// <summary>
    /// Encrypts saved secrets for the current Windows user (DPAPI), as base64 text; null stays null.
    /// </summary>
    public static class StringEncryption
    {
        public static string Encrypt(string plain)
        {
            if (plain == null) return null;
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(plain), null, DataProtectionScope.CurrentUser));
        }

        public static string Decrypt(string encrypted)
        {
            if (encrypted == null) return null;
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(encrypted), null, DataProtectionScope.CurrentUser));
        }
    }
}
