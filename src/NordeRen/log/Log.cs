/*
 * Static logger that sends each message to up to three sinks, each chosen per call from
 * appSettings: the Windows event log, the console and a text file named by date. The file writer
 * is opened once, when the class is first used, and all calls share it until close.
 */
using System;
using System.Configuration;
using System.IO;
using System.Diagnostics;

namespace NordeRen.log
{
    public class Log
    {
        /// <summary>
        /// The file path is PathLog, then [NordeRen], then the yyyyMMdd date from getFecha, then
        /// .log. The name is fixed at first use, so a process that runs past midnight keeps writing
        /// to the earlier day's file.
        /// </summary>
        private static StreamWriter logFile = File.AppendText(ConfigurationManager.AppSettings["PathLog"] + "\\[NordeRen]" + getFecha() + ".log");


        public static void write(String mensaje)
        {
            write(mensaje, String.Empty);
        }
        public static void write(String mensaje, String detalle)
        {
            // Write to the Event Log
            String eventLog = ConfigurationManager.AppSettings["EventLog"];
            if (eventLog != null)
            {
                // S or Y, in either case, turns a sink on. The EventLog key may be absent, but
                // Console and Text must be set, because their values are upper-cased without a
                // null check.
                if ((eventLog != null && eventLog.ToUpper() == "S") || eventLog.ToUpper() == "Y")
                {
                    try
                    {
                        //si ocurre excepcion en creacion de eventLog, no guardar en el event log
                        using (EventLog eventLog1 = new EventLog())
                        {
                            eventLog1.Source = "NordeRen";
                            eventLog1.WriteEntry(mensaje);
                        }
                    }
                    catch
                    {
                        // An event log failure is reported on the console, and logging goes on
                        // with the other sinks.
                        Console.WriteLine("Imposible acceder al Event Log. No se inserta Log.");
                    }
                }
            }


            // Write to the console
            String console = ConfigurationManager.AppSettings["Console"];
            if ((console.ToUpper() == "S") || (console.ToUpper() == "Y"))
            {
                Console.WriteLine(mensaje + (String.IsNullOrEmpty(detalle)? "" :" - "+detalle));
            }

            // Write to a log file
            String Textfile = ConfigurationManager.AppSettings["Text"];
            if ((Textfile.ToUpper() == "S") || (Textfile.ToUpper() == "Y"))
            {   
                //Escribimos la fecha y luego el mensaje recibido
                logFile.Write("[{0} {1}]", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString());
                logFile.Write(" {0}", mensaje);
                if(!"".Equals(detalle)){
                    logFile.Write(" - {0}", detalle);
                }
                logFile.WriteLine("");
                // Flushing after each entry keeps the file current even if the process ends
                // without calling close.
                logFile.Flush();
            }
        }
        public static void close()
        {
            // The shared writer is not reopened, so any file logging after this call throws.
            logFile.Close();
        }
        public static String getFecha()
        {
            int day = System.DateTime.Now.Day;
            int month = System.DateTime.Now.Month;
            int year = System.DateTime.Now.Year;
            String fecha = "";
            fecha += year;
            // Month and day are padded to two digits, so month 3 and day 7 add 03 and 07 after the
            // year.
            if (month < 10)
            {
                fecha += "0" + month;
            }
            else
            {
                fecha += month;
            }
            if (day < 10)
            {
                fecha += "0" + day;
            }
            else
            {
                fecha += day;
            }

            return fecha;
        }

    }
}
