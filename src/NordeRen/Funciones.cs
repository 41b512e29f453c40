/*
 * Static file utilities for the run. They write a MemoryStream to disk, optionally with the
 * content's MD5 in the file name; move or delete files, logging failures of the delete or move
 * instead of throwing; and parse numbers with zero as the fallback. Both GrabarArchivo overloads
 * close the stream they are given, so callers must not use it afterwards.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Data.OleDb;
using NordeRen.FileHelper;
using NordeRen.log;

namespace NordeRen
{
    static class Funciones
    {
        /// <summary>
        /// FileMode.Create overwrites an existing file. WriteTo copies the whole buffer whatever
        /// the stream's Position, so a stream that was just read or hashed still writes in full.
        /// </summary>
        public static void GrabarArchivo(MemoryStream mStream, string archivo)
        {
            FileStream fWriter;
            fWriter = File.Open(archivo, FileMode.Create);
            mStream.WriteTo(fWriter);
            fWriter.Close();
            fWriter = null;
            mStream.Close();
            mStream = null;

            Log.write(string.Format("Archivo {0} generado", archivo));
            
        }

        /// <summary>
        /// Names the file archivo, a dash, the 32-character MD5 hex and .txt, so archivo salida
        /// becomes salida-&lt;hash&gt;.txt, and returns the same hash through the out parameter.
        /// Hashing first leaves Position at the end, which does not matter because WriteTo ignores
        /// Position.
        /// </summary>
        public static void GrabarArchivo(MemoryStream mStream, string archivo, out string MD5ArchivoDevolver)
        {
            string sHash = HashMD5(mStream);
            MD5ArchivoDevolver=sHash;

            FileStream fWriter;
            string archivo2=archivo + "-" + sHash + ".txt";
            fWriter = File.Open(archivo2, FileMode.Create);
            mStream.WriteTo(fWriter);
            fWriter.Close();
            fWriter = null;
            mStream.Close();
            mStream = null;

            Log.write(string.Format("Archivo {0} generado", archivo2));

        }

        /// <summary>
        /// Rewinds to the start so the hash covers the whole stream even if it was already read,
        /// then reads to the end, leaving Position there. BitConverter gives uppercase byte pairs
        /// separated by dashes; removing the dashes yields 32 uppercase hex characters for the
        /// 16-byte digest.
        /// </summary>
        public static string HashMD5(MemoryStream memoryStream)
        {
            MD5CryptoServiceProvider cryptoProvider = new MD5CryptoServiceProvider();
            memoryStream.Seek(0, SeekOrigin.Begin);
            cryptoProvider.ComputeHash(memoryStream);
            return BitConverter.ToString(cryptoProvider.Hash).Replace("-", "");
        }

        /// <summary>
        /// Moves archivo into carpeta under the same file name, replacing a file of that name
        /// already there. Does nothing if the source is missing, and only logs if the folder is
        /// missing.
        /// </summary>
        public static void MoverArchivo(string archivo, string carpeta)
        {
            if (File.Exists(archivo))
            {
                //Verificar existencia del directorio
                if (!new DirectoryInfo(carpeta).Exists)
                {
                    Log.write(string.Format("El directorio {0} para mover el archivo {1} no existe", carpeta, archivo));
                    return;
                }

                string archivoNuevo = Path.Combine(carpeta, Path.GetFileName(archivo));


                //Borrado de archivo si está ya en carpeta para evitar error de ya existe
                if (File.Exists(archivoNuevo))
                {
                    // If this delete fails the file still exists, so the check below skips the
                    // move and the source stays where it was.
                    try
                    {
                        File.Delete(archivoNuevo);
                    }
                    catch
                    {
                        Log.write(string.Format("El archivo {0} ya existe y no pudo ser borrado. Verifique permisos", archivoNuevo));
                    }

                }

                //Se intenta mover el archivo
                if (!File.Exists(archivoNuevo))
                {
                    try
                    {
                        // File.Move fails when the destination exists, which is why the delete
                        // comes first.
                        File.Move(archivo, archivoNuevo);
                        Log.write(string.Format("Archivo {0} movido a carpeta {1}.", Path.GetFileName(archivo), carpeta));
                    }
                    catch
                    {
                        Log.write(string.Format("El archivo {0} no pudo ser movido. Verifique permisos en carpeta {1}", Path.GetFileName(archivo), carpeta));

                    }
                }


            }

        }

        public static void BorrarArchivo(string archivo)
        {
            if (File.Exists(archivo))
            {
                try
                {
                    File.Delete(archivo);
                    Log.write(string.Format("Borrado archivo {0} .", Path.GetFileName(archivo)));
                }
                catch
                {
                    Log.write(string.Format("El archivo {0} no pudo ser borrado. Verifique permisos", Path.GetFileName(archivo)));
                }

            }
        }

        /// <summary>
        /// Returns 0 for null, empty, non-numeric or out-of-range text, which cannot be told apart
        /// from a real 0. Str2Int64 follows the same rule for 64-bit values.
        /// </summary>
        public static int Str2Int32(string Dato)
        {
            int int32;
            if (Int32.TryParse(Dato, out int32))
                return int32;
            else
                return 0;
        }

        public static Int64 Str2Int64(string Dato)
        {
            Int64 int64;
            if (Int64.TryParse(Dato, out int64))
                return int64;
            else
                return 0;
        }
    }
}
