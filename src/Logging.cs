/*
 * Appends timestamped, tab-separated lines to LogFiles\Logfile.txt under the client root, creating
 * the folder and a header line on first use. Each call writes to disk at once. The two error
 * strings collect messages for callers to read later.
 */
using System;
using System.IO;
using System.Text;

namespace UOFF
{
    public static class Logging
    {
        private static string listItem;
        private static string listHeader;
        /// <summary>
        /// Built once when the class is first used, so later changes to the client root path are
        /// not picked up.
        /// </summary>
        public static string loggingPath = Settings.UOFFClientRootDirectoryFullPath + "\\LogFiles";

        /// <summary>
        /// Formats the line as timestamp, sender, [type] and message separated by double tabs,
        /// using the current culture's date format, then writes it at once.
        /// </summary>
        public static void AddListItemToLoggingList(string type, string sender, string information)
        {
            DateTime currTime = DateTime.Now;
            listHeader = "ZEITSTEMPEL\t\tPROGRAMMSCHRITT\t\t[INFORMATIONSTYP]\t\tMELDUNG";
            listItem = currTime.ToString() + "\t\t" + sender + "\t\t" + "[" + type + "]\t\t" + information;
            WriteLogFile();
        }

        public static void WriteLogFile()
        {
            bool success = false;
            // Creating the folder logs too and overwrites listItem, so the line to write is kept here.
            string currentListItem = listItem;
            string FullLogFileName = loggingPath + "\\" + "Logfile" + ".txt";
            if (!Directory.Exists(loggingPath))
            {
                success = Helper.CreateDirectory(loggingPath);
                if (success)
                {
                    Helper.SetSecurityForUserAccountWithFullControl(loggingPath, "Administratoren");
                    Helper.SetSecurityForUserAccountWithFullControl(loggingPath, "SYSTEM");
                }
            }
            // The header is written only when the file is created, so it appears once at the top.
            if (!File.Exists(FullLogFileName))
            {
                string[] createText = { listHeader };
                File.WriteAllLines(FullLogFileName, createText, Encoding.UTF8);
            }
            File.AppendAllText(FullLogFileName, currentListItem + Environment.NewLine, Encoding.UTF8);
        }

        /// <summary>
        /// Messages accumulate by plain concatenation and are never cleared here; callers supply
        /// their own spacing.
        /// </summary>
        public static string minorError = string.Empty;
        public static string fatalError = string.Empty;
    }
}
