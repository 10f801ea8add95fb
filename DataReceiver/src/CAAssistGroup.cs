using System;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Text;

namespace CAAssistGroup
{
    /// <summary>
    /// Facts about this machine that a licence key is bound to.
    /// </summary>
    public static class CASysInfo
    {
        /// <summary>
        /// A number that stays the same on one machine: built from its name and processor count.
        /// </summary>
        public static int GetCompositeCPU()
        {
            int hash = unchecked((int)2166136261);
            foreach (char c in Environment.MachineName.ToUpperInvariant() + "/" + Environment.ProcessorCount)
            {
                hash = unchecked((hash ^ c) * 16777619);
            }
            return hash;
        }
    }

    /// <summary>
    /// The cipher of the stored licence key: DecryptBlock returns exactly what EncryptBlock was given.
    /// </summary>
    public static class Encryption
    {
        private static readonly byte[] Key = SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes("DataReceiver licence key block"));

        public static byte[] EncryptBlock(byte[] data)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
                byte[] block = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(block, 0);
                cipher.CopyTo(block, aes.IV.Length);
                return block;
            }
        }

        public static byte[] DecryptBlock(byte[] block)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(block, iv, iv.Length);
                aes.IV = iv;
                return aes.CreateDecryptor().TransformFinalBlock(block, iv.Length, block.Length - iv.Length);
            }
        }
    }

    /// <summary>
    /// Name/value pairs whose text form (name=value;...) FromString reads back.
    /// </summary>
    public class NamedValueCollectionEX : NameValueCollection
    {
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            foreach (string name in AllKeys)
            {
                text.Append(Uri.EscapeDataString(name)).Append('=').Append(Uri.EscapeDataString(this[name])).Append(';');
            }
            return text.ToString();
        }

        public static NamedValueCollectionEX FromString(string text)
        {
            NamedValueCollectionEX collection = new NamedValueCollectionEX();
            foreach (string pair in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split('=');
                collection[Uri.UnescapeDataString(parts[0])] = Uri.UnescapeDataString(parts[1]);
            }
            return collection;
        }
    }
}
