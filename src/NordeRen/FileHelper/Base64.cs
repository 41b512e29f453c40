/*
 * Base 64 decoding of the data the bank sends inside its replies.
 */
using System;

namespace NordeRen.FileHelper
{
    public class Base64
    {
        public byte[] decode(string data)
        {
            return Convert.FromBase64String(data);
        }
    }
}
