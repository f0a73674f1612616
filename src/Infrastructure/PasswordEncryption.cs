using System;
using System.Security.Cryptography;
using System.Text;

namespace CobraMote.Infrastructure
{
    /// <summary>
    /// Protects passwords for the settings file with the framework's data protection for the
    /// current user; the result is Base64 text.
    /// </summary>
    public class PasswordEncryption
    {
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("CobraMote.Settings");

        public string EncryptPassword(string password)
        {
            var protectedBytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(password ?? string.Empty), Entropy, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(protectedBytes);
        }

        public string DecryptPassword(string encryptedPassword)
        {
            var plainBytes = ProtectedData.Unprotect(Convert.FromBase64String(encryptedPassword), Entropy, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(plainBytes);
        }
    }
}
