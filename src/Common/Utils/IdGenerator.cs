/*
 * Produces random hexadecimal identifiers from a cryptographic generator and can insert separators
 * into them at set positions. For example, 4 bytes give 8 hex characters.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Common.Utils 
{
    public static class IdGenerator 
    {
        private static RandomNumberGenerator rnd = RandomNumberGenerator.Create();

        /// <summary>
        /// Each byte becomes two hex characters, so the result is always twice byte_length long, in
        /// upper or lower case as requested.
        /// </summary>
        public static string GenerateHexString(int byte_length, bool is_upper = false)
        {
            byte[] array = new byte[byte_length];
            string str = "";
            rnd.GetBytes(array);
            string fmt = is_upper ? "{0:X2}" : "{0:x2}";
            for (int i = 0; i < byte_length; i++)
            {
                str += String.Format(fmt, array[i]);
            }
            return str;
        }

        /// <summary>
        /// Inserts from the last index backwards so every index refers to a position in the
        /// original string: "abcdef" with [2,4] and "-" becomes "abcd-ef", then "ab-cd-ef". Indices
        /// must be ascending and within range, otherwise Insert throws.
        /// </summary>
        public static string InsertSeparators(string source_str, int[] indices, string separator)
        {
            string dest_str = source_str;
            int count = indices.Length;
            for (int i = count - 1; i >= 0; i--)
            {
                dest_str = dest_str.Insert(indices[i], separator);
            }
            return dest_str;
        }
    }
}
