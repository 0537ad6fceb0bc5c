// Stand-in for the maker's Renmera.Encryption library (not served by any registry): salted
// PBKDF2 (HMAC-SHA256) password hashes, stored as "iterations.salt.hash" in base64.
using System;
using System.Security.Cryptography;

namespace Renmera.Encryption
{
    public interface IPassword
    {
        string HashPassword(string password);
        bool VerifyPassword(string hashedPassword, string password);
    }

    public class Password : IPassword
    {
        private const int CIterations = 10000;
        private const int CSaltBytes = 16;
        private const int CHashBytes = 32;

        public string HashPassword(string password)
        {
            var salt = new byte[CSaltBytes];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }
            return $"{CIterations}.{Convert.ToBase64String(salt)}.{Convert.ToBase64String(Derive(password, salt, CIterations))}";
        }

        /// <summary>
        /// A stored hash that is not in the "iterations.salt.hash" form throws FormatException.
        /// </summary>
        public bool VerifyPassword(string hashedPassword, string password)
        {
            var parts = hashedPassword.Split('.');
            if (parts.Length != 3)
            {
                throw new FormatException("Stored password hash is not in iterations.salt.hash form");
            }
            var expected = Convert.FromBase64String(parts[2]);
            var actual = Derive(password, Convert.FromBase64String(parts[1]), int.Parse(parts[0]));
            int difference = expected.Length ^ actual.Length;
            for (int i = 0; i < Math.Min(expected.Length, actual.Length); i++)
            {
                difference |= expected[i] ^ actual[i];
            }
            return difference == 0;
        }

        private static byte[] Derive(string password, byte[] salt, int iterations)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations, HashAlgorithmName.SHA256))
            {
                return pbkdf2.GetBytes(CHashBytes);
            }
        }
    }
}
