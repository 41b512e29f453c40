/*
 * Zip helpers built on DotNetZip. CompressFile packs one byte array as a single .txt entry into a
 * MemoryStream the caller supplies. DecompressFileToDirectory unpacks a zip held in memory onto
 * disk, and CopyTo pumps one stream into another.
 */
using System;
using Ionic.Zip;
using System.IO;

namespace NordeRen.FileHelper
{
    public class Ziper
    {
        public static void CopyTo(Stream src, Stream dest)
        {
            byte[] bytes = new byte[4096];

            int cnt;

            // This copies in 4096-byte chunks until Read returns 0. Neither stream is rewound
            // before or after the copy.
            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }

        public static void CompressFile(byte[] mem, ref MemoryStream zipContent, string zipname = "")
		{
			if (zipname == string.Empty)
			{
				// With no name given, the entry is called TMP plus a 14-digit timestamp, where hh
				// is the 12-hour clock.
				zipname = "TMP" + DateTime.Now.ToString("yyyyMMddhhmmss");
			}
			
			try
			{
                var memStr = new MemoryStream();
                memStr.Write(mem,0,mem.Length);
                // The stream is rewound so that AddEntry reads the data from its start.
                memStr.Position = 0;

                using (var zip = new ZipFile())
				{
					zip.AddEntry(zipname + ".txt", memStr);
					zip.Save(zipContent);
                    // The stream is rewound so the caller reads the zip from its start.
                    zipContent.Position = 0;
				}
			}
			catch (Exception)
			{
				throw;
			}

		}
        public static void DecompressFileToDirectory(byte[] mem, string pathDownload)
        {
            try
            {
                using (var stream = new MemoryStream(mem))
                {
                    // read the zip file into a zip file instance
                    using (var zip = ZipFile.Read(stream))
                    {
                        zip.ExtractAll(pathDownload);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }

        }




    }
}
