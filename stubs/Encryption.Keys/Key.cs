// Stand-in for the outside Encryption.Keys library, which is not available here.
// Real symmetric encryption (AES-CBC with an HMAC-SHA256 tag) under a fixed key for each
// key size; the text comes out as Base64, so it never holds a ';'.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Encryption.Keys
{
    public class Key
    {
        public string Encryption(int bits, string data)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Secret(bits, "aes");
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(data);
                byte[] body;
                using (ICryptoTransform enc = aes.CreateEncryptor())
                    body = aes.IV.Concat(enc.TransformFinalBlock(plain, 0, plain.Length)).ToArray();
                return Convert.ToBase64String(body.Concat(Tag(bits, body)).ToArray());
            }
        }

        // Gives back the exact text, or "" for text that this key did not encrypt.
        public string Decryption(int bits, string data)
        {
            try
            {
                byte[] all = Convert.FromBase64String(data);
                if (all.Length < 64) return "";
                byte[] body = all.Take(all.Length - 32).ToArray();
                if (!Tag(bits, body).SequenceEqual(all.Skip(body.Length))) return "";
                using (Aes aes = Aes.Create())
                {
                    aes.Key = Secret(bits, "aes");
                    aes.IV = body.Take(16).ToArray();
                    using (ICryptoTransform dec = aes.CreateDecryptor())
                        return Encoding.UTF8.GetString(dec.TransformFinalBlock(body, 16, body.Length - 16));
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        private static byte[] Secret(int bits, string use)
        {
            using (SHA256 sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes("Encryption.Keys/" + use + "/" + bits));
        }

        private static byte[] Tag(int bits, byte[] body)
        {
            using (HMACSHA256 mac = new HMACSHA256(Secret(bits, "mac")))
                return mac.ComputeHash(body);
        }
    }
}
