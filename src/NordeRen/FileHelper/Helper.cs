/*
 * Static conversions between streams, byte arrays, signed byte arrays, ASCII strings and
 * hexadecimal text. The methods share no state and can be called in any order.
 */
using System;
using System.Text;
using System.IO;

namespace NordeRen.FileHelper
{
     public class Helper
    {
         public static byte[] Stream2ByteArray(Stream content)
         {
             // The buffer is sized from Length, so the stream must support Length. The loop is
             // needed because Read may return fewer bytes than asked for. If the stream ends
             // early, the rest of the array stays zero.
             var bytes = new byte[content.Length];
             var numBytesToRead = (int)content.Length;
             var numBytesRead = 0;
             while (numBytesToRead > 0)
             {
                 var n = content.Read(bytes, numBytesRead, numBytesToRead);
                 if (n == 0)
                     break;
                 numBytesRead += n;
                 numBytesToRead -=  n;
             }
             return bytes;
         }


         public static byte[] ConvertToBytes(String str)
         {
             byte[] inBytes = null;
             if (str != null)
                inBytes = Encoding.ASCII.GetBytes(str);
             return inBytes;
         }



         public static sbyte[] Bytes2SBytes(byte[] inByteArray)
         {
             sbyte[] outSByteArray = new sbyte[inByteArray.Length];
             for (int i = 0; i < inByteArray.Length; i++)
             {
                 // This shifts each value by 128 instead of keeping its bits, so 0 becomes -128,
                 // 200 becomes 72 and 255 becomes 127.
                 outSByteArray[i] = (sbyte)(inByteArray[i] - 128);
             }
             return outSByteArray;
         }

         public static byte[] SBytes2Bytes(sbyte[] inSByteArray)
         {
             byte[] outByteArray = new byte[inSByteArray.Length];
             for (int i = 0; i < inSByteArray.Length; i++)
             {
                 // This is the inverse shift of Bytes2SBytes: -128 becomes 0 and 72 becomes 200.
                 outByteArray[i] = (byte)(inSByteArray[i] + 128);
             }
             return outByteArray;
         }

         public static String ConvertByteToHexa(byte[] vdata)
         {
             String strUTFHexValue = "";
             for (int i = 0; i < vdata.Length; i++)
             {
                 // The "x2" format writes two digits per byte, so {10, 255} gives "0aff".
                 strUTFHexValue += vdata[i].ToString("x2");
             }

             return strUTFHexValue;
         }
 
    }
}
