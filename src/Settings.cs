/*
 * Holds the program-wide configuration as static properties and loads it from a Settings.xml file.
 * SetSettings is the entry point: it first resets every value to the defaults in SettingsDefault,
 * then derives the settings directory and the Settings.xml path from the client root directory,
 * reads the file and overrides any values it contains, and finally derives the ProgramFiles,
 * UserProfile and UserHomeDirectory paths from that same root. CreateSettingsXML goes the other
 * way and writes the current in-memory values to the file, so it needs both path setters to have
 * run first. Every step reports through Logging.AddListItemToLoggingList.
 */
using System;

namespace UOFF
{
    /// <summary>
    /// Diese Klasse wird verwendet um die globalen Daten zu speichern.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Der vollqualifizierte Name des Quellservers der Profile
        /// Wird aus der Datei Settings.xml gelesen.
        /// </summary>
        public static string UOFFProfileSourceServerName { get; private set; }

        /// <summary>
        /// Auszufuehrende Aktion, mit der das Skript aufgerufen wird
        /// </summary>
        public static string UOFFToDo { get; private set; }

        /// <summary>
        /// Der name des Benutzers fuer eventuell benoetigtes Zugriffsrecht aufs Profil
        /// </summary>
        public static string UOFFUserName { get; private set; }

        /// <summary>
        /// Das Passwort des Benutzers fuer eventuell benoetigtes Zugriffsrecht aufs Profil
        /// </summary>
        public static string UOFFPassword { get; private set; }

        /// <summary>
        /// Der Typ des Benutzers der sich anmeldet
        /// Wird aus der Datei Settings.xml gelesen.
        /// </summary>
        public static string UOFFUserType { get; private set; }

        /// <summary>
        /// Gibt an, ob der Benutzer lokale administrative Rechte hat.
        /// Wird aus der Datei Settings.xml gelesen.
        /// </summary>
        public static bool UOFFUserIsLocalAdmin { get; private set; }

        /// <summary>
        /// Der Typ des Usereintrags im AD-Schema
        /// Wird standardmaessig auf UOFF gesetzt.
        /// Wird aus der Datei Settings.xml gelesen.
        /// </summary>
        public static string UOFFSchoolType { get; private set; }

        /// <summary>
        /// Standardmaessig wird das Profil und die VerzeichnisStrukur des Users vom ProfileSourceServer geholt
        /// Wird UseDefaultProfile auf true gesetzt, nutzt der User ein lokales Profil und den Client-OS Datenordner
        /// </summary>
        public static bool UOFFUseDefaultProfile { get; private set; }

        /// <summary>
        /// Standardmaessig liegen alle Programmdaten und usereigene Dateien in C:\paedML_UOFF
        /// </summary>
        public static string UOFFClientRootDirectoryFullPath { get; private set; }

        /// <summary>
        /// Standardmaessig wird die Anzahl von Tagen der Daten auf dem Server auf 3650 gesetzt.
        /// Die Anzahl der Tage, die die Serverdaten wie z.B. UserHomeDirectory und UserProfile von ihrem letzten Zugriffsdatum
        /// behalten werden.
        /// </summary>
        public static int UOFFUserFilesRemainingInDays { get; private set; }

        /// <summary>
        /// Verzeichnispfad wo die Programmdaten liegen, wird per SetProgramFilesDirectoryFullPath gesetzt
        /// </summary>
        public static string ProgramFilesDirectoryFullPath { get; private set; }

        /// <summary>
        /// Verzeichnispfad wo die Einstellungsdaten liegen, wird per SetSettingsDirectoryFullPath gesetzt
        /// </summary>
        public static string SettingsDirectoryFullPath { get; private set; }

        /// <summary>
        /// Dateipfad zur Datei Settings.xml, wird per SetSettingsXMLFileFullPath gesetzt
        /// </summary>
        public static string SettingsXMLFileFullPath { get; private set; }

        /// <summary>
        /// Built as the client root plus "\UserProfile" by SetUserProfileRootDirectoryFullPath; it
        /// stays null until SetSettings has run.
        /// </summary>
        public static string UserProfileRootDirectoryFullPath { get; private set; }

        /// <summary>
        /// Unlike the other properties, its setter is public, so code outside this class can
        /// replace the value SetSettings builds, which is the client root plus
        /// "\UserHomeDirectory".
        /// </summary>
        public static string UserHomeRootDirectoryFullPath { get; set; }

        /// <summary>
        /// Setzt die Werte in den Settings auf bestimmte Standardwerte, bevor diese mit den Werten aus den std. Dateien überschrieben werden.
        /// </summary>
        public static void SettingsDefault()
        {
            // Every derived path is built from this root, so it has to be set before the path
            // setters run; with this value the settings directory becomes
            // C:\paedML_UOFF\ProgramFiles.
            UOFFClientRootDirectoryFullPath = @"C:\paedML_UOFF";
            UOFFToDo = "create";
            UOFFProfileSourceServerName = "SP01";
            UOFFSchoolType = "UOFF";
            UOFFUseDefaultProfile = false;
            UOFFUserType = "Schueler";
            UOFFUserIsLocalAdmin = false;
            // These placeholder credentials remain in effect whenever Settings.xml has no
            // uOFFUserName or uOFFPassword element.
            UOFFUserName = "Offline";
            UOFFPassword = "Offline";
            // Used when the file has no parseable uOFFUserFilesRemainingInDays value.
            UOFFUserFilesRemainingInDays = 3650;
        }

        /// <summary>
        /// Derives the settings directory from the current client root and always returns true;
        /// with the default root this gives C:\paedML_UOFF\ProgramFiles.
        /// </summary>
        public static bool SetSettingsDirectoryFullPath()
        {
            // This is the same path that SetProgramFilesDirectoryFullPath later assigns to
            // ProgramFilesDirectoryFullPath.
            SettingsDirectoryFullPath = UOFFClientRootDirectoryFullPath + @"\ProgramFiles";
            Logging.AddListItemToLoggingList("INFORMATION", "SetSettingsDirectoryFullPath", "Die Vorgabe fuer den Pfad fuer Settings ist: " + SettingsDirectoryFullPath);
            return true;
        }

        /// <summary>
        /// Must run after SetSettingsDirectoryFullPath, because in C# null concatenated with a
        /// string yields only that string, so an unset directory would leave the path as just
        /// "\Settings.xml".
        /// </summary>
        public static bool SetSettingsXMLFileFullPath()
        {
            SettingsXMLFileFullPath = SettingsDirectoryFullPath + @"\Settings.xml";
            Logging.AddListItemToLoggingList("INFORMATION", "SetSettingsXMLFileFullPath", "Die Vorgabe fuer die Datei Settings.xml ist: " + SettingsXMLFileFullPath);
            return true;
        }

        /// <summary>
        /// Writes the current in-memory values to SettingsXMLFileFullPath and returns true only if
        /// the file exists afterwards. It does not create SettingsDirectoryFullPath; if that
        /// directory is missing, it logs an error and returns false without writing anything.
        /// </summary>
        public static bool CreateSettingsXML()
        {
            bool isSettingsXmlFileCreationSuccessful = false;

            if (System.IO.Directory.Exists(SettingsDirectoryFullPath))
            {
                #region Create Settings.xml

                // XmlWriter.Create overwrites any existing file at this path. The writer is
                // disposed at the end of the using block, which flushes the content before the
                // existence check below.
                using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(SettingsXMLFileFullPath))
                {
                    writer.WriteStartDocument();
                    // Layout: a uOFFSettings root element with four group elements beneath it.
                    // SetSettings matches only the leaf element names, so the grouping has no
                    // effect on reading.
                    writer.WriteStartElement("uOFFSettings");

                    writer.WriteStartElement("uOFFJobSettings");
                    writer.WriteElementString("uOFFToDo", UOFFToDo.ToString());
                    writer.WriteEndElement();

                    writer.WriteStartElement("uOFFSourceSettings");
                    writer.WriteElementString("uOFFServerName", UOFFProfileSourceServerName.ToString());
                    // bool.ToString writes "True" or "False"; SetSettings lowercases before
                    // comparing, so these values read back correctly.
                    writer.WriteElementString("uOFFUseLocalProfile", UOFFUseDefaultProfile.ToString());
                    writer.WriteEndElement();

                    writer.WriteStartElement("uOFFTargetSettings");
                    writer.WriteElementString("uOFFClientRootDirectoryFullPath", UOFFClientRootDirectoryFullPath.ToString());
                    writer.WriteElementString("uOFFUserFilesRemainingInDays", UOFFUserFilesRemainingInDays.ToString());
                    writer.WriteEndElement();

                    // uOFFSchoolType and uOFFUserType are not written, so a file created here and
                    // read back leaves those two at their defaults.
                    writer.WriteStartElement("uOFFUserSettings");
                    writer.WriteElementString("uOFFUserName", UOFFUserName.ToString());
                    writer.WriteElementString("uOFFPassword", UOFFPassword.ToString());
                    writer.WriteElementString("uOFFUserIsLocalAdmin", UOFFUserIsLocalAdmin.ToString());
                    writer.WriteEndElement();

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
                #endregion

                #region Validate Settings.xml
                // Success is judged only by whether the file exists; exceptions thrown by the
                // writer are not caught here and reach the caller.
                if (System.IO.File.Exists(SettingsXMLFileFullPath))
                {
                    Logging.AddListItemToLoggingList("INFORMATION", "CreateSettingsXML", "Die Datei settings.xml wurde erfolgreich anglegt: " + SettingsXMLFileFullPath);
                    isSettingsXmlFileCreationSuccessful = true;
                }
                else
                {
                    Logging.AddListItemToLoggingList("FEHLER", "CreateSettingsXML", "Die Datei settings.xml ist nicht vorhanden: " + SettingsXMLFileFullPath);
                    isSettingsXmlFileCreationSuccessful = false;
                }
                #endregion
            }
            else
            {
                Logging.AddListItemToLoggingList("FEHLER", "CreateSettingsXML", "Der Pfad ist nicht vorhanden: " + SettingsDirectoryFullPath);
                isSettingsXmlFileCreationSuccessful = false;
            }
            return isSettingsXmlFileCreationSuccessful;
        }

        /// <summary>
        /// Returns true when Settings.xml existed and was read, even if it contained none of the
        /// known elements. False means the defaults stay in effect. In both cases the derived
        /// directory paths are set at the end.
        /// </summary>
        public static bool SetSettings()
        {
            bool isReadSettingsSuccessful = false;

            // Resetting first means a repeated call does not keep values from an earlier file that
            // a newer file leaves out.
            SettingsDefault();

            SetSettingsDirectoryFullPath();

            SetSettingsXMLFileFullPath();

            if (System.IO.File.Exists(SettingsXMLFileFullPath))
            {
                Logging.AddListItemToLoggingList("INFORMATION", "ReadSettingsXML", "Werte aus Settings.XML: ");

                // Errors from malformed XML are not caught here; values read before the faulty
                // spot remain assigned.
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(SettingsXMLFileFullPath))
                {
                    while (reader.Read())
                    {
                        // For each recognized start element, reader.Read() moves to the next node
                        // and that node's Value is used. For <uOFFToDo>Create</uOFFToDo> this is
                        // the text "Create". For an empty element the next node is an end tag,
                        // whitespace or an element, so the value becomes the empty string after
                        // trimming. If an element appears more than once, the last one wins.
                        if (reader.IsStartElement())
                        {
                            switch (reader.Name)
                            {
                                case "uOFFToDo":
                                    if (reader.Read())
                                    {
                                        // Lowercased as well as trimmed, so " Create " becomes
                                        // "create", which matches the default's spelling.
                                        UOFFToDo = reader.Value.Trim().ToLower();
                                        Logging.AddListItemToLoggingList("INFORMATION", "ReadSettingsXML", "UOFFToDo: " + UOFFToDo);
                                    }
                                    break;
                                case "uOFFServerName":
                                    if (reader.Read())
                                    {
                                        // Server, school type, user type, user name and password
                                        // keep their case; only surrounding whitespace is removed.
                                        UOFFProfileSourceServerName = reader.Value.Trim();
                                        Logging.AddListItemToLoggingList("INFORMATION", "ReadSettingsXML", "UOFFServerName: " + UOFFProfileSourceServerName);
                                    }
                                    break;
                                case "uOFFUseLocalProfile":
                                    if (reader.Read())
                                    {
                                        // Only "true", after trimming and ignoring case, turns the
                                        // local profile on; any other text gives false.
                                        UOFFUseDefaultProfile = reader.Value.Trim().ToLower() == "true";
                                        Logging.AddListItemToLoggingList("INFORMATION", "ReadSettingsXML", "UOFFUseLocalProfile: " + UOFFUseDefaultProfile.ToString());
                                    }
                                    break;
                                case "uOFFSchoolType":
                                    if (reader.Read())
                                    {
                                        UOFFSchoolType = reader.Value.Trim();
                                        Logging.AddListItemToLoggingList("INFORMATION", "ReadSettingsXML", "UOFFSchoolType: " + UOFFSchoolType);
                                    }
                                    break;
                                case "uOFFUserType":
                                    if (reader.Read())
                                    {
                                        UOFFUserType = reader.Value.Trim();
                                        Logging.AddListItemToLoggingList("INFORMATION", "ReadSettingsXML", "UOFFUserType: " + UOFFUserType);
                                    }
                                    break;

                                case "uOFFUserFilesRemainingInDays":
                                    if (reader.Read())
                                    {
                                        try
                                        {
                                            // For example, "30" gives 30. Text such as "abc", an
                                            // empty value, or a number outside the int range such
                                            // as "99999999999" throws; the catch keeps the
                                            // previous value, which is the 3650 default unless an
                                            // earlier duplicate element set it. Negative numbers
                                            // are accepted unchanged.
                                            UOFFUserFilesRemainingInDays = Convert.ToInt32(reader.Value.Trim());
                                            Logging.AddListItemToLoggingList("INFORMATION", "ReadSettingsXML", "UOFFUserFilesRemainingInDays: " + UOFFUserFilesRemainingInDays.ToString());
                                        }
                                        catch (Exception)
                                        {
                                            Logging.AddListItemToLoggingList("FEHLER", "ReadSettingsXML", "UOFFUserFilesRemainingInDays: Fehler -> Der angegebene Wert ist keine ganze Zahl!");
                                        }
                                    }
                                    break;
                                case "uOFFUserName":
                                    if (reader.Read())
                                    {
                                        UOFFUserName = reader.Value.Trim();
                                        Logging.AddListItemToLoggingList("INFORMATION", "ReadSettingsXML", "UOFFUserName: " + UOFFUserName);
                                    }
                                    break;
                                case "uOFFPassword":
                                    if (reader.Read())
                                    {
                                        UOFFPassword = reader.Value.Trim();
                                        // The value is assigned but masked in the log.
                                        Logging.AddListItemToLoggingList("INFORMATION", "ReadSettingsXML", "UOFFPassword: ********");
                                    }
                                    break;
                                case "uOFFUserIsLocalAdmin":
                                    if (reader.Read())
                                    {
                                        string uOFFUserIsLocalAdminTmp = string.Empty;
                                        uOFFUserIsLocalAdminTmp = reader.Value.Trim();
                                        uOFFUserIsLocalAdminTmp = uOFFUserIsLocalAdminTmp.ToLower();

                                        // Compared case-insensitively after trimming, so "TRUE"
                                        // and " true " both give true.
                                        if (uOFFUserIsLocalAdminTmp == "true")
                                        {
                                            UOFFUserIsLocalAdmin = true;
                                            Logging.AddListItemToLoggingList("INFORMATION", "ReadSettingsXML", "UOFFUserIsLocalAdmin: " + UOFFUserIsLocalAdmin.ToString());
                                        }
                                        else if (uOFFUserIsLocalAdminTmp == "false")
                                        {
                                            UOFFUserIsLocalAdmin = false;
                                            Logging.AddListItemToLoggingList("INFORMATION", "ReadSettingsXML", "UOFFUserIsLocalAdmin: " + UOFFUserIsLocalAdmin.ToString());
                                        }
                                        else
                                        {
                                            // Any other text, such as "1", "yes" or an empty
                                            // value, gives false and logs that the value could not
                                            // be read.
                                            UOFFUserIsLocalAdmin = false;
                                            Logging.AddListItemToLoggingList("INFORMATION", "ReadSettingsXML", "UOFFUserIsLocalAdmin: Der Wert konnte nicht ausgelesen werden und wrid deshalb auf FALSE gesetzt!");
                                        }
                                    }
                                    break;
                                // Names not listed above are skipped, including the root and group
                                // elements and uOFFClientRootDirectoryFullPath. As a result, no
                                // value read from the file changes the client root.
                                default:
                                    break;
                            }
                        }
                    }
                }

                // Reached only if no exception came out of the read loop.
                isReadSettingsSuccessful = true;
            }
            else
            {
                isReadSettingsSuccessful = false;
                Logging.AddListItemToLoggingList("FEHLER", "ReadSettingsXML", "Die Settings.xml-Datei ist nicht erreichbar: " + SettingsXMLFileFullPath + "Es werden ersatzweise die Default-Settings verwendet!");
                // Appended to Logging.minorError without a separator, so several such messages run
                // together in that string.
                Logging.minorError = Logging.minorError + "Die Settings.xml-Datei ist nicht erreichbar: " + SettingsXMLFileFullPath + "Es werden ersatzweise die Default-Settings verwendet!";
            }
            #region 
            // Werte für die Pfade aktualisieren
            SetProgramFilesDirectoryFullPath();
            // Within this class, UOFFClientRootDirectoryFullPath is set only by SettingsDefault,
            // so these paths always start from C:\paedML_UOFF.
            SetUserProfileRootDirectoryFullPath();
            SetUserHomeRootDirectoryFullPath();

            #endregion
            return isReadSettingsSuccessful;
        }

        /// <summary>
        /// Public so it can be called on its own. It uses whatever client root is current and
        /// always returns true.
        /// </summary>
        public static bool SetProgramFilesDirectoryFullPath()
        {
            // Gives the same path as SettingsDirectoryFullPath, for example
            // C:\paedML_UOFF\ProgramFiles.
            Settings.ProgramFilesDirectoryFullPath = Settings.UOFFClientRootDirectoryFullPath + @"\ProgramFiles";
            Logging.AddListItemToLoggingList("INFORMATION", "SetProgramFilesDirectoryFullPath", "Der Pfad fuer ProgramFiles ist " + Settings.ProgramFilesDirectoryFullPath);

            return true;
        }

        /// <summary>
        /// Private, so it runs only from SetSettings. It always returns true.
        /// </summary>
        private static bool SetUserHomeRootDirectoryFullPath()
        {
            Settings.UserHomeRootDirectoryFullPath = Settings.UOFFClientRootDirectoryFullPath + @"\UserHomeDirectory";
            Logging.AddListItemToLoggingList("INFORMATION", "SetUserHomeRootDirectoryFullPath", "Das RootDirectory fuer das UserHomeDirectory ist " + Settings.UserHomeRootDirectoryFullPath);

            return true;
        }

        /// <summary>
        /// Private and called only from SetSettings; with the default root it gives
        /// C:\paedML_UOFF\UserProfile. It always returns true.
        /// </summary>
        private static bool SetUserProfileRootDirectoryFullPath()
        {
            Settings.UserProfileRootDirectoryFullPath = Settings.UOFFClientRootDirectoryFullPath + @"\UserProfile";
            Logging.AddListItemToLoggingList("INFORMATION", "SetUserProfileRootDirectoryFullPath", "Das RootDirectory fuer das Profil ist " + Settings.UserProfileRootDirectoryFullPath);

            return true;
        }
    }
}
