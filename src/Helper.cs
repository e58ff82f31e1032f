/*
 * Prepares and tears down a local Windows user setup: it builds a fixed directory tree with access
 * rules, creates and removes network shares, finds and updates a local account through the WinNT
 * directory provider, imports registry files and prepares a profile hive. Most operations either
 * call .NET file and security APIs directly or hand a command line to UseAnyExe, which runs an
 * external tool and turns its exit code into a bool. Each step writes a line through Logging.
 * Failures that matter to the caller are appended to Logging.fatalError or Logging.minorError
 * rather than thrown. SetUserProfileSource fills the two source-path properties that later profile
 * steps read.
 */
using System;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using Microsoft.VisualBasic.FileIO;
using System.DirectoryServices;

namespace UOFF
{
    /// <summary>
    /// Holds no state apart from the two profile-source properties. Most methods report failure
    /// through a false result instead of throwing, so callers must check what they get back.
    /// </summary>
    public static class Helper
    {
        /*
         * saves default paths
         */
        #region

        public static string UserProfileDirectoryFullPathSource { get; private set; }
        /// <summary>
        /// Path of the hive file inside UserProfileDirectoryFullPathSource: ntuser.man for a server
        /// profile, ntuser.dat for the default profile.
        /// </summary>
        public static string NTUserFileFullPathSource { get; private set; }
        #endregion

        /*
         * Base structures
         */
        #region

        public static bool CreateDefaultStructureAndFiles()
        {
            bool retCode = false;

            // Builds the tree in order: the client root first, then the settings, user home and
            // user profile directories beneath it, which are only attempted when the root exists.
            // Access rules for Administratoren and SYSTEM are added to the root only when this
            // call created it, whereas the three child directories get them on every run. The
            // result is true only if all four directories exist at the end; otherwise the reason
            // is appended to Logging.fatalError.
            if (!Directory.Exists(Settings.UOFFClientRootDirectoryFullPath))
            {
                CreateDirectory(Settings.UOFFClientRootDirectoryFullPath);
                if (Directory.Exists(Settings.UOFFClientRootDirectoryFullPath))
                {
                    SetSecurityForUserAccountWithFullControl(Settings.UOFFClientRootDirectoryFullPath, "Administratoren");
                    SetSecurityForUserAccountWithFullControl(Settings.UOFFClientRootDirectoryFullPath, "SYSTEM");
                }
            }
            // Checked again after the creation attempt, so a root that already existed still gets
            // its children checked.
            if (Directory.Exists(Settings.UOFFClientRootDirectoryFullPath))
            {
                if (!Directory.Exists(Settings.SettingsDirectoryFullPath))
                {
                    CreateDirectory(Settings.SettingsDirectoryFullPath);
                }
                if (Directory.Exists(Settings.SettingsDirectoryFullPath))
                {
                    SetSecurityForUserAccountWithFullControl(Settings.SettingsDirectoryFullPath, "Administratoren");
                    SetSecurityForUserAccountWithFullControl(Settings.SettingsDirectoryFullPath, "SYSTEM");

                    // The settings XML is only written when missing, so an existing file keeps its
                    // values.
                    if (!File.Exists(Settings.SettingsXMLFileFullPath))
                    {
                        Settings.CreateSettingsXML();
                    }
                }

                if (!Directory.Exists(Settings.UserHomeRootDirectoryFullPath))
                {
                    CreateDirectory(Settings.UserHomeRootDirectoryFullPath);
                }
                if (Directory.Exists(Settings.UserHomeRootDirectoryFullPath))
                {
                    SetSecurityForUserAccountWithFullControl(Settings.UserHomeRootDirectoryFullPath,"Administratoren");
                    SetSecurityForUserAccountWithFullControl(Settings.UserHomeRootDirectoryFullPath, "SYSTEM");
                }

                if (!Directory.Exists(Settings.UserProfileRootDirectoryFullPath))
                {
                    CreateDirectory(Settings.UserProfileRootDirectoryFullPath);
                }
                if (Directory.Exists(Settings.UserProfileRootDirectoryFullPath))
                {
                    SetSecurityForUserAccountWithFullControl(Settings.UserProfileRootDirectoryFullPath, "Administratoren");
                    SetSecurityForUserAccountWithFullControl(Settings.UserProfileRootDirectoryFullPath, "SYSTEM");
                }
            }
            if (Directory.Exists(Settings.UOFFClientRootDirectoryFullPath) &&
               Directory.Exists(Settings.SettingsDirectoryFullPath) &&
               Directory.Exists(Settings.UserProfileRootDirectoryFullPath) &&
               Directory.Exists(Settings.UserHomeRootDirectoryFullPath))
            {
                Logging.AddListItemToLoggingList("INFORMATION", "CreateDefaultStructureAndFiles", "Die Basisstruktur fuer UOFF wurde angelegt.");
                retCode = true;
            }
            else
            {
                Logging.AddListItemToLoggingList("FEHLER", "CreateDefaultStructureAndFiles", "Die Basisstruktur fuer UOFF konnte nicht (vollstaendig) angelegt werden.");
                retCode = false;
                Logging.fatalError += "Es konnten nicht alle zwingend benoetigten Verzeichnisse angelegt werden!";
            }
            return retCode;
        }

        /// <summary>
        /// Logs the attempt and forwards to DeleteDirectory, whose result is returned unchanged.
        /// </summary>
        public static bool DeleteUserHomeRootDirectoryFullPath()
        {
            bool retCode = false;
            Logging.AddListItemToLoggingList("INFORMATION", "DeleteUserHomeRootDirectoryFullPath",
                                            "Es wird versucht, das UserHomeRootDirectory zu loeschen.");
            retCode = DeleteDirectory(Settings.UserHomeRootDirectoryFullPath);
            return retCode;
        }

        /// <summary>
        /// Same pattern as DeleteUserHomeRootDirectoryFullPath, applied to the user profile root.
        /// </summary>
        public static bool DeleteUserProfileRootDirectoryFullPath()
        {
            bool retCode = false;
            Logging.AddListItemToLoggingList("INFORMATION", "DeleteUserProfileRootDirectoryFullPath",
                                            "Es wird versucht, das UserProfileRootDirectory zu loeschen.");
            retCode = DeleteDirectory(Settings.UserProfileRootDirectoryFullPath);
            return retCode;
        }

        #endregion

        /*
         * Directory functions
         */
        #region
        public static bool CreateDirectory(string _directoryToCreateFullPath)
        {
            // Makes up to four attempts and stops as soon as the directory exists. Returns true
            // when the final attempt succeeded. If the directory already exists on entry, the loop
            // never runs and the result is false, so callers test Directory.Exists themselves
            // instead of relying on this value.
            bool retCode = false;
            int i = 0;
            while ((!Directory.Exists(_directoryToCreateFullPath)) && (i < 4))
            {
                i++;
                try
                {
                    Directory.CreateDirectory(_directoryToCreateFullPath);
                    Logging.AddListItemToLoggingList("INFORMATION", "CreateDirectory", "Das Verzeichnis " + _directoryToCreateFullPath +
                                                    " wurde am " + Directory.GetCreationTime(_directoryToCreateFullPath)
                                                    + " angelegt.");
                    retCode = true;
                }
                catch (Exception ex)
                {
                    Logging.AddListItemToLoggingList("FEHLER", "CreateDirectory", "Das Verzeichnis " + _directoryToCreateFullPath +
                                                    " konnte nicht angelegt werden: " + ex.ToString());
                    retCode = false;
                }
            }
            return retCode;
        }


        
        /// <summary>
        /// Each of up to five passes escalates through three methods while the directory still
        /// exists: a recursive Directory.Delete, then a Robocopy purge, then cmd's rd /S /Q, with
        /// 10 ms pauses between them. The returned value comes from whichever step ran last in the
        /// last pass. A path that does not exist on entry returns false without any attempt.
        /// </summary>
        public static bool DeleteDirectory(string _directoryToDeleteFullPath)
        {
            bool retCode = false;

            int DeleteTries = 0;
            int MaxTries = 5;
            int sleepTime = 10;

            while ((Directory.Exists(_directoryToDeleteFullPath)) && (DeleteTries < MaxTries))
            {
                DeleteTries++;
                try
                {
                    Directory.Delete(_directoryToDeleteFullPath, true);
                    Logging.AddListItemToLoggingList("INFORMATION", "DeleteDirectory",
                                                     "Das Verzeichnis " + _directoryToDeleteFullPath + " wurde geloescht.");
                    retCode = true;
                }
                catch (Exception ex)
                {
                    Logging.AddListItemToLoggingList("FEHLER", "DeleteDirectory",
                                                    "Das Verzeichnis " + _directoryToDeleteFullPath + " konnte nicht geloescht werden: "
                                                    + ex.ToString());
                    retCode = true;
                }

                // The existence check after this pause decides whether the next removal method
                // runs.
                System.Threading.Thread.Sleep(sleepTime);

                if (Directory.Exists(_directoryToDeleteFullPath))
                {
                    string exeFileName = "RoboCopy.exe";
                    // Mirrors the DoNotDeleteThisFolder directory under
                    // ProgramFilesDirectoryFullPath onto the target. /purge removes destination
                    // entries that are not in the source, so the target's contents go while the
                    // target folder itself can remain for the rd step below. /R:5 /W:10 make
                    // Robocopy retry a failing file five times with 10 s waits.
                    string exeArguments = "\"" + Settings.ProgramFilesDirectoryFullPath + "\\DoNotDeleteThisFolder\" \""
                                          + _directoryToDeleteFullPath + "\" /purge /purge /COPY:DAT /R:5 /W:10";
                    string logInfo = "UseRobocpyPurgeToDeleteFolder";
                    string logMessage = "Robocopy hat fuer DeleteDirectory folgenden Befehl ausgefuehrt: ";

                    retCode = UseAnyExe(exeFileName, exeArguments, logInfo, logMessage);
                }
                
                System.Threading.Thread.Sleep(sleepTime);

                if (Directory.Exists(_directoryToDeleteFullPath))
                {
                    string exeFileName = "cmd.exe";
                    // rd runs through cmd /C because it is a shell built-in, not an executable. /S
                    // removes the whole subtree and /Q suppresses the confirmation prompt.
                    string exeArguments = "/C rd \"" + _directoryToDeleteFullPath + "\" /S /Q";
                    string logInfo = "UseRDToDeleteFolder";
                    string logMessage = "rd hat fuer DeleteDirectory folgenden Befehl ausgefuehrt: ";

                    retCode = UseAnyExe(exeFileName, exeArguments, logInfo, logMessage);
                }
            }

            return retCode;
        }

        #endregion
        
        /*
         * specific methods
         */
        #region
        public static bool DoesUserAccountExists(string _userName)
        {
            // Binds to the local computer through the WinNT provider and looks the name up among
            // its children with schema class user. Children.Find throws when no such entry exists,
            // so the catch turns a missing account, like any other lookup error, into false.
            DirectoryEntry localMachine = GetLocalMachineEntry();
            bool retCode = false;

            if (localMachine != null)
            {
                try
                {
                    if (localMachine.Children.Find(_userName, "user") != null)
                    {
                        retCode = true;
                    }
                }
                catch
                {
                    retCode = false;
                }
            }
            localMachine.Close();
            localMachine.Dispose();
            return retCode;
        }

        /// <summary>
        /// Builds the userFlags value for a local account: a normal account whose password never
        /// expires and cannot be changed by the user. The ADS_USER_FLAG values are combined with
        /// bitwise OR, so the order of combination does not matter.
        /// </summary>
        public static int SetUserAccountFlags()
        {
            int flags = (int)ADS_USER_FLAG.ADS_UF_NORMAL_ACCOUNT;
            int newFlags = flags;

            int otherFlags1 = (int)ADS_USER_FLAG.ADS_UF_DONT_EXPIRE_PASSWD;
            int otherFlags2 = (int)ADS_USER_FLAG.ADS_UF_PASSWD_CANT_CHANGE;

            // Combine flags (use binary 'OR' operation)
            newFlags = newFlags | otherFlags2 | otherFlags1;
            return newFlags;
        }

        /// <summary>
        /// Rewrites an existing local account: password, description, the profile path from _path
        /// and the flags from SetUserAccountFlags, all written together by CommitChanges. A missing
        /// account is only logged as a warning, and errors during the update are logged with their
        /// message rather than thrown, so the void result does not tell the caller whether it
        /// worked.
        /// </summary>
        public static void ResetUserPasswordAndFlags(string _userName, string _password, string _path)
        {
            DirectoryEntry localMachine = GetLocalMachineEntry();
            if (localMachine != null)
            {
                // DoesUserAccountExists opens and closes its own machine entry; the Find below
                // repeats the lookup on this one.
                if (Helper.DoesUserAccountExists(_userName))
                {
                    DirectoryEntry x = null;
                    try
                    {
                        x = localMachine.Children.Find(_userName, "user");
                        x.Invoke("SetPassword", new object[] { _password });
                        x.Invoke("SetPassword", new object[] { _password });
                        x.Invoke("Put", new object[] { "Description", "Lokaler Benutzer fuer paedML_UOFF" });
                        x.Invoke("Put", new object[] { "Profile", _path });
                        x.Invoke("Put", new object[] { "userFlags", Helper.SetUserAccountFlags() });
                        // Put only stages values on the cached object; nothing reaches the account
                        // database before CommitChanges.
                        x.CommitChanges();
                        Logging.AddListItemToLoggingList("INFORMATION", "ResetUserPasswordAndFlags", "ResetUserPasswordAndFlags wurde erfolgreich durchgeführt.");
                    }
                    catch (Exception ex)
                    {
                        Logging.AddListItemToLoggingList("FEHLER", "ResetUserPasswordAndFlags", "ResetUserPasswordAndFlags: " + ex.Message);
                    }
                    finally
                    {
                        if (x != null)
                        {
                            x.Close();
                            x.Dispose();
                        }
                    }
                }
                else
                {
                    Logging.AddListItemToLoggingList("WARNUNG", "ResetUserPasswordAndFlags", " Der Benutzer existiert nicht!");
                }
            }
            localMachine.Close();
            localMachine.Dispose();
        }

        /// <summary>
        /// Adds an Allow rule for full control on an existing directory, inherited by subfolders
        /// and files through ContainerInherit and ObjectInherit, with no propagation limits.
        /// Returns false when the path is missing or when resolving the account name or writing the
        /// ACL throws, for example because no account of that name exists on this system.
        /// </summary>
        public static bool SetSecurityForUserAccountWithFullControl(string _fullPath, string _userName)
        {
            bool securityAdded = false;

            try
            {
                if (Directory.Exists(_fullPath))
                {
                    Helper.AddDirectorySecurity(_fullPath, 
                                                _userName, 
                                                FileSystemRights.FullControl,
                                                InheritanceFlags.ContainerInherit
                                                | InheritanceFlags.ObjectInherit,
                                                PropagationFlags.None,
                                                AccessControlType.Allow);
                    Logging.AddListItemToLoggingList("INFORMATION","SetSecurityForUserAccountWithFullControl", 
                                                    "Pfad: " + _fullPath + " Benutzer: " + _userName);
                    securityAdded = true;
                }
                else
                {
                    Logging.AddListItemToLoggingList("WARNUNG", "SSetSecurityForUserAccountWithFullControl", 
                                                     "Der Pfad: " + _fullPath + " existiert nicht .");
                    securityAdded = false;
                }
            }
            catch (Exception)
            {
                Logging.AddListItemToLoggingList("FEHLER", "SetSecurityForUserAccountWithFullControl", 
                                                 "Problem beim Setzen von Rechten auf den Pfad: " + _fullPath + " Benutzer: " + _userName);
                securityAdded = false;
            }

            return securityAdded;
        }

        /// <summary>
        /// Works like SetSecurityForUserAccountWithFullControl but grants ReadAndExecute with
        /// InheritanceFlags.None. The rule therefore applies to the folder itself and is not
        /// inherited by its files or subfolders. A failure here is logged as WARNUNG rather than
        /// FEHLER.
        /// </summary>
        public static bool SetSecurityForUserAccountWithReadAndExecuteFolderOnly(string _fullPath, string _userName)
        {
            bool securityAdded = false;
            try
            {
                if (Directory.Exists(_fullPath))
                {
                    Helper.AddDirectorySecurity(_fullPath, 
                                                _userName, 
                                                FileSystemRights.ReadAndExecute,
                                                InheritanceFlags.None,
                                                PropagationFlags.None,
                                                AccessControlType.Allow);
                    Logging.AddListItemToLoggingList("INFORMATION", "SetSecurityForUserAccountWithReadAndExecuteFolderOnly",
                                                    "Pfad: " + _fullPath + " Benutzer: " + _userName);
                    securityAdded = true;
                }
                else
                {
                    Logging.AddListItemToLoggingList("WARNUNG", "SetSecurityForUserAccountWithReadAndExecuteFolderOnly",
                                                    "Der Pfad: " + _fullPath + " existiert nicht .");
                    securityAdded = false;
                }
            }
            catch (Exception)
            {
                Logging.AddListItemToLoggingList("WARNUNG", "SetSecurityForUserAccountWithReadAndExecuteFolderOnly",
                                                "Problem beim Setzen von Rechten auf den Pfad: " + _fullPath + " Benutzer: " 
                                                + _userName);
                securityAdded = false;
            }
            return securityAdded;
        }

        /// <summary>
        /// Copies the whole tree, subdirectories included, with Microsoft.VisualBasic's
        /// FileSystem.CopyDirectory; _override decides whether existing target files are
        /// overwritten. Any exception, such as a missing source, gives false and logs only the two
        /// paths, not the exception text.
        /// </summary>
        public static bool CopyDir(string _sourceFullPath, string _targetFullPath, bool _override)
        {
            bool retCode = false;
            try
            {
                
                FileSystem.CopyDirectory(_sourceFullPath, _targetFullPath, _override);
                
                Logging.AddListItemToLoggingList("INFORMATION", "CopyDirectory", "Die Dateien wurden erfolgreich von "
                                                + _sourceFullPath + " nach " + _targetFullPath + " kopiert.");
                
                retCode = true;
            }
            catch (Exception)
            {
                Logging.AddListItemToLoggingList("FEHLER", "CopyDirectory", "Die Dateien konnten nicht von "
                                                + _sourceFullPath + " nach " + _targetFullPath + " kopiert werden!");
                retCode = false;
            }
            
            return retCode;
        }

        /// <summary>
        /// Shares the home directory under a name derived from the user, granting full access to
        /// Jeder and Administratoren. Success is judged not by net.exe's exit code but by whether
        /// _userHomeDirectoryShare, the path through which the share is reached, exists. Up to four
        /// net share attempts are made while it is missing. If it is still unreachable afterwards,
        /// the failure is appended to Logging.fatalError.
        /// </summary>
        public static Boolean CreateShareWithNetShare(string _userName, string _userHomeDirectoryFullPath, string _userHomeDirectoryShare)
        {
            bool retCode = false;
            int i = 0;

            /*
             * First method = net share:
             * succeeded on Win 7
             */

            string exeFileName = "net.exe";
            // For example, _userName "u1" gives the share name u1Share$; the trailing $ hides the
            // share from normal browsing.
            string exeArguments = "share " + _userName + "Share$=\"" + _userHomeDirectoryFullPath + "\" /GRANT:Jeder,FULL /GRANT:Administratoren,FULL";
            string logInfo = "SetShareWithNetShare";
            string logMessage = "Es wird mit net share versucht, eine Freigabe zu setzen: ";

            // If the share path is already reachable on entry, no command runs and only the check
            // below sets the result.
            while ((!Directory.Exists(_userHomeDirectoryShare)) && (i < 4))
            {
               
                i++;
                if (!Directory.Exists(_userHomeDirectoryShare))
                {
                    retCode = UseAnyExe(exeFileName, exeArguments, logInfo, logMessage);
                }
            }

            if (Directory.Exists(_userHomeDirectoryShare))
            {
                Logging.AddListItemToLoggingList("INFORMATION", "CreateShareWithNetShare",
                                                 "Es wurde erfolgreich die Freigabe " + _userHomeDirectoryShare + " gesetzt.");
                retCode = true;
            }
            else
            {
                Logging.AddListItemToLoggingList("FEHLER", "CreateShareWithNetShare",
                                                 "Probleme beim Setzen der Freigabe auf " + _userHomeDirectoryFullPath + ".");
                Logging.fatalError += "Die Freigabe auf " + _userHomeDirectoryFullPath + " ist nicht erreichbar! ";
                retCode = false;
            }
            return retCode;
        }

        /// <summary>
        /// Imports every file in the given directory, whatever its extension, with regedit /s,
        /// which suppresses the confirmation dialog. The result is that of the last file processed.
        /// An empty directory or a missing one yields false and is logged only as information.
        /// </summary>
        public static Boolean SetRegistryEntries(string _RegFileFullPath)
        {
            bool retCode = false;
            int i = 0;

            string exeFileName = "regedit.exe";
            string exeArguments = "/s  ";
            string logInfo = "SetRegistryEntries";
            string logMessage = "Es wird mit regedit versucht, die Registry zu bearbeiten: ";

            if (Directory.Exists(_RegFileFullPath))
            {
                DirectoryInfo dir = new DirectoryInfo(_RegFileFullPath);

                foreach (FileInfo file in dir.GetFiles())
                {
                    // Each path is quoted so file names with spaces reach regedit as one argument;
                    // the separating spaces are already part of exeArguments.
                    retCode = UseAnyExe(exeFileName, exeArguments + "\"" + file.FullName + "\"", logInfo, logMessage);
                    i++;
                }

                if (i == 0)
                {
                    Logging.AddListItemToLoggingList("INFORMATION", "SetRegistryEntries", "Es sind keine Registry-Eintraege im Verzeichnis " 
                                                     + _RegFileFullPath + " vorhanden.");
                    
                }
                 
            }
            else
            {
                Logging.AddListItemToLoggingList("INFORMATION", "SetRegistryEntries", "Das Verzeichnis " + _RegFileFullPath + " ist nicht vorhanden.");
            }
            return retCode;
        }

        /// <summary>
        /// Runs attrib with the given switches on an existing directory; for example, parameter +h
        /// and path C:\x give the arguments +h "C:\x". Nothing runs, and the result is false, when
        /// the directory is missing or the parameter is empty.
        /// </summary>
        public static bool SetAttrib(string _attribFullPath, string _attribParameter)
        {
            bool retCode = false;

            string exeFileName = "attrib.exe";
            string exeArguments = _attribParameter + " \"" + _attribFullPath + "\"";
            string logInfo = "SetRegistryEntries";
            string logMessage = "Es wird mit attrib.exe versucht, ein Verzeichnis mit einem Attribut zu versehen: ";

            if ((Directory.Exists(_attribFullPath)) && (_attribParameter != string.Empty))
            {
                retCode = UseAnyExe(exeFileName, exeArguments, logInfo, logMessage);
            }
            return retCode;
        }

        /// <summary>
        /// Removes the share named as in CreateShareWithNetShare; /Y answers net's confirmation
        /// prompts. It retries up to four times while _userHomeDirectoryShare is still reachable.
        /// It returns the exit-code result of the last attempt, or false if the share path did not
        /// exist to begin with.
        /// </summary>
        public static Boolean DeleteShareWithNetShare(string _userName, string _userHomeDirectoryShare, string _userHomeDirectoryFullPath)
        {
            bool retCode = false;
            int i = 0;

            string exeFileName = "net.exe";
            string exeArguments = "share " + _userName + "Share$ /delete /Y";
            string logInfo = "DeleteShareWithNetShare";
            string logMessage = "Es wird mit net share versucht, eine Freigabe zu loeschen: ";

            while ((Directory.Exists(_userHomeDirectoryShare)) && (i < 4))
            {
                i++;
                retCode = UseAnyExe(exeFileName, exeArguments, logInfo, logMessage);
            }
            return retCode;
        }

        /// <summary>
        /// Loads the hive file at _fullPath under HKEY_USERS\locuser, or unloads that key again;
        /// _fullPath is only used for loading. The hive must be loaded before its keys can be
        /// edited and unloaded afterwards so that the file is released.
        /// </summary>
        private static bool TransferNTUserToRegistry(string _fullPath, RegistryTransfer _transferType)
        {
            bool retCode = false;

            string exeArguments;
            string exeFileName = "reg.exe";
            string logInfo = "TransferNTUserToRegistry";
            string logMessage = "Es wird mit reg.exe versucht, eine Freigabe zu loeschen: ";

            if (_transferType == RegistryTransfer.Unload)
            {
                exeArguments = "unload HKU\\locuser";
                logMessage = "Es wird mit reg.exe versucht, das ntuser-Profils in der Registry zu entladen: ";
            }
            else
            {
                exeArguments = "load HKU\\locuser \"" + _fullPath + "\"";
                logMessage = "Es wird mit reg.exe versucht, das ntuser-Profils in der Registry zu laden: ";
            }
            retCode = UseAnyExe(exeFileName, exeArguments, logInfo, logMessage);

            return retCode;
        }
        /// <summary>
        /// Runs SetACL.exe from the settings directory against the key Users\locuser, setting full
        /// control for S-1-1-0, which /sid marks as a SID. /r:cont_obj makes the setting apply to
        /// the containers and objects below the key. This only works while TransferNTUserToRegistry
        /// has the hive loaded.
        /// </summary>
        private static bool SetRightsWithSetACLinRegistry()
        {
            bool retCode = false;

            string exeFileName = Settings.SettingsDirectoryFullPath + "\\SetACL.exe";
            string exeArguments = "\"Users\\locuser\" /registry /set S-1-1-0 /full /r:cont_obj /sid";
            string logInfo = "SetRightsWithSetACLinRegistry";
            string logMessage = "Es wird mit SetACL.exe versucht, eine Berechtigung in der Registry zu setzen: ";
            
            retCode = UseAnyExe(exeFileName, exeArguments, logInfo, logMessage);

            return retCode;
        }
        /// <summary>
        /// Order matters: load the hive, set its permissions, then unload it. The unload runs
        /// whenever the load succeeded, even after a permission failure, so the hive is not left
        /// mounted. The returned value is the permission step's result: a missing file or a failed
        /// load gives false, and the unload's outcome does not affect it. A missing file or a
        /// failed permission step is also recorded in Logging.minorError.
        /// </summary>
        public static bool PrepareNTUser(string _NTUserFileFullPath)
        {
            bool successfull = false;
            bool noErrors = false;
            if (File.Exists(_NTUserFileFullPath))
            {
                successfull = TransferNTUserToRegistry(_NTUserFileFullPath, RegistryTransfer.Load);
                if (successfull)
                {
                    noErrors = SetRightsWithSetACLinRegistry();
                    if (!noErrors)
                    {
                        Logging.AddListItemToLoggingList("FEHLER", "PrepareNTUser", "Es gab Probleme beim Anpassen der Registry-Eintraege!");
                        Logging.minorError += "PrepareNTUSer: Es gab Probleme beim Anpassen der Registry-Eintraege!";
                    }
                    successfull = TransferNTUserToRegistry(_NTUserFileFullPath, RegistryTransfer.Unload);
                }
            }
            else
            {
                noErrors = false;
                Logging.AddListItemToLoggingList("FEHLER", "PrepareNTUser", "Der Pfad " + _NTUserFileFullPath + " ist nicht erreichbar.");
                Logging.minorError += "PrepareNTUSer: Der Pfad auf " + _NTUserFileFullPath + " ist nicht erreichbar! ";
            }
            return noErrors;
        }
        #endregion

        /*
         * helper functions to make my controlls more generic
         */
        #region
        public static bool UseAnyExe(string _exeFileName, string _exeArguments, string _logInfo, string _logMessage)
        {
            // Starts the program without a shell or window and without redirecting its output,
            // waits at most 30 s, and kills it if it is still running. Success means it started,
            // ended in time and returned an accepted exit code. Every other outcome, including a
            // program that cannot be found, becomes false, with the full command line and the
            // exception logged. Because UseShellExecute is false, a bare name such as net.exe is
            // located through the operating system's executable search.
            bool retCode = false;

            // Use any general exe to get informations
            //
            Process anyExe = new Process();
            anyExe.StartInfo.FileName = _exeFileName;

            anyExe.StartInfo.UseShellExecute = false;
            anyExe.StartInfo.CreateNoWindow = true;
            anyExe.StartInfo.RedirectStandardOutput = false;
            anyExe.StartInfo.RedirectStandardError = false;
            anyExe.StartInfo.Arguments = _exeArguments;
            try
            {
                if (!anyExe.Start())
                    throw new Exception();
                anyExe.WaitForExit(30000);
                // WaitForExit(30000) returns after 30 s even if the process is still running, so
                // HasExited is what separates a timeout from a normal end.
                if (!anyExe.HasExited)
                {
                    anyExe.Kill();
                    throw new TimeoutException();
                }
                // RoboCopy.exe reports success with exit codes below 8, the other tools with 0.
                if (anyExe.ExitCode >= (_exeFileName == "RoboCopy.exe" ? 8 : 1))
                    throw new Exception("ExitCode: " + anyExe.ExitCode);
                Logging.AddListItemToLoggingList("INFORMATION", _logInfo, _logMessage + anyExe.StartInfo.FileName
                                                 + " " + anyExe.StartInfo.Arguments);
                retCode = true;
            }
            catch (Exception ex)
            {
                Logging.AddListItemToLoggingList("FEHLER", _logInfo, _logMessage + anyExe.StartInfo.FileName +
                                                " " + anyExe.StartInfo.Arguments + " "+ ex.ToString());
                retCode = false;
            }
            finally
            {
                anyExe.Dispose();
            }
            return retCode;
        }

        // Adds an ACL entry on the specified directory for the specified account.
        //
        public static void AddDirectorySecurity(string directoryPath, string identity, FileSystemRights fileSystemRights,
                                                 InheritanceFlags inheritanceFlags, PropagationFlags propogationFlags, AccessControlType accessControlType)
        {
            // Read-modify-write: the directory's current ACL is fetched, the rule is added to it,
            // and the whole descriptor is written back, so existing entries are kept. Exceptions
            // are not caught here; the SetSecurity methods catch them.
            DirectoryInfo dInfo = new DirectoryInfo(directoryPath);
            DirectorySecurity dSecurity = dInfo.GetAccessControl();
            dSecurity.AddAccessRule(new FileSystemAccessRule(identity, fileSystemRights,
                                                                inheritanceFlags, propogationFlags, accessControlType));
            dInfo.SetAccessControl(dSecurity);
        }

        public static DirectoryEntry GetLocalMachineEntry()
        {
            DirectoryEntry localMachine = null;

            try
            {
                string WinNTComputerEntry = "WinNT://" + System.Environment.MachineName + ",computer";
                localMachine = new DirectoryEntry(WinNTComputerEntry);

            }
            catch 
            {
                localMachine = null;
            }
            return localMachine;
        }

        /// <summary>
        /// Selects whether TransferNTUserToRegistry loads or unloads the hive.
        /// </summary>
        private enum RegistryTransfer
        {
            Load,
            Unload
        }

        /// <summary>
        /// Chooses the profile template. With UOFFUseDefaultProfile false, it points at the server
        /// share: server S, user type T, school type K and extension v6 give
        /// \\S\Serverprofile$\BenutzerProfile\T\K.v6 with ntuser.man. With it true, it uses
        /// DefaultProfile\Default User.&lt;extension&gt; under the program files directory with
        /// ntuser.dat. Both properties are set before the checks, so they hold the attempted paths
        /// even when the method returns false.
        /// </summary>
        public static bool SetUserProfileSource()
        {
            if (Settings.UOFFUseDefaultProfile == false)
            {
                UserProfileDirectoryFullPathSource = "\\\\" + Settings.UOFFProfileSourceServerName + "\\Serverprofile$\\BenutzerProfile\\" 
                                                        + Settings.UOFFUserType + "\\" + Settings.UOFFSchoolType + "."
                                                        + OSVersion.ProfileExtension();
                NTUserFileFullPathSource = UserProfileDirectoryFullPathSource + "\\ntuser.man";
            }
            else if (Settings.UOFFUseDefaultProfile == true)
            {
                UserProfileDirectoryFullPathSource = Settings.ProgramFilesDirectoryFullPath + "\\DefaultProfile\\Default User."
                                                      + OSVersion.ProfileExtension();
                NTUserFileFullPathSource = UserProfileDirectoryFullPathSource + "\\ntuser.dat";
            }
            bool retCode = false;
            // True needs both the folder and the hive file. An unreachable folder is logged as
            // INFORMATION and a folder without its hive file as FEHLER; both return false.
            if (Directory.Exists(UserProfileDirectoryFullPathSource))
            {
                if (File.Exists(NTUserFileFullPathSource))
                {
                    Logging.AddListItemToLoggingList("INFORMATION", "SetUserProfileSource", "Die Datei ntuser ist im Profilpfad der Vorlage für das lokale Profil vorhanden: " + NTUserFileFullPathSource);
                    retCode = true;
                }
                else
                {
                    Logging.AddListItemToLoggingList("FEHLER", "SetUserProfileSource", "Die Datei ntuser ist im Profilpfad der Vorlage für das lokale Profil nicht vorhanden: " + NTUserFileFullPathSource);
                    retCode = false;
                }
            }
            else
            {
                Logging.AddListItemToLoggingList("INFORMATION", "SetUserProfileSource", "Der Profilpfad der Vorlage für das lokale Profil ist nicht erreichbar: " + UserProfileDirectoryFullPathSource);
                retCode = false;
            }
            return retCode;
        }
        #endregion
    }
}
