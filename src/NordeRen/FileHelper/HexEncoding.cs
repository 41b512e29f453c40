/*
 * Conversions between byte arrays and hexadecimal text.
 */
using System;
using System.Text;

namespace NordeRen.FileHelper
{
    public class HexEncoding
    {
        /// <summary>
        /// Dos dígitos hexadecimales en mayúscula por byte.
        /// </summary>
        public static string ToString(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        /// <summary>
        /// Bytes del texto hexadecimal. discarded cuenta los caracteres que no son dígitos
        /// hexadecimales y se saltean; un último dígito sin par también se descarta.
        /// </summary>
        public static byte[] GetBytes(string hexString, out int discarded)
        {
            discarded = 0;
            StringBuilder digits = new StringBuilder(hexString.Length);
            foreach (char c in hexString)
            {
                if (Uri.IsHexDigit(c))
                    digits.Append(c);
                else
                    discarded++;
            }
            if (digits.Length % 2 != 0)
            {
                digits.Length--;
                discarded++;
            }

            byte[] bytes = new byte[digits.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(digits.ToString(i * 2, 2), 16);
            }
            return bytes;
        }
    }
}
