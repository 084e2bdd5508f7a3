/*
 * Converts between ints and GUIDs by putting the int's four bytes at the start of an otherwise
 * zero 16-byte array. It also turns an email into an uppercase hex MD5 digest of its lower-cased
 * text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Dalsalix.Blocks.Business.Signature.Services.DomainServices
{
    public static  class GuidConverter
    {
        public static string Int2Guid(int value)
        {
            byte[] bytes = new byte[16];
            // Guid2Int reads back these same first four bytes, so Guid2Int(new Guid(Int2Guid(n)))
            // returns n.
            BitConverter.GetBytes(value).CopyTo(bytes, 0);
            return new Guid(bytes).ToString();
        }

        public static int Guid2Int(Guid value)
        {
            return BitConverter.ToInt32(value.ToByteArray(), 0);
        }

        public static string CreateFromEmail(string email)
        {
            var stringEmail = email.ToLower();
            using (var md5Hash = MD5.Create())
            {
                // ASCII encoding turns each non-ASCII character into '?', so emails that differ
                // only in such characters hash the same.
                byte[] data = Encoding.ASCII.GetBytes(stringEmail);
                // Compute hash from the bytes of the text
                byte[] hash = md5Hash.ComputeHash(data);
                // Build up the hash String
                StringBuilder sbHash = new StringBuilder();
                foreach (byte b in hash)
                {
                    // Each of the 16 hash bytes becomes two uppercase hex digits, giving 32
                    // characters.
                    sbHash.Append(b.ToString("X2"));
                }
                return sbHash.ToString();
            }
        }
    }
}
