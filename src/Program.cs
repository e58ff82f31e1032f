/*
 * Drives the installation and removal of a local offline user on the current machine. Main refuses
 * to run on four fixed machine names, loads default settings, makes sure the client root directory
 * exists and then calls Init. Init checks the OS profile extension, reads the settings, builds the
 * base structure and constructs the shared static User object. Depending on the configured action,
 * Main then runs CreateUserOffline or DeleteUserOffline, and both rely on objUser, so Init must
 * return true first. The outcome is reported through Logging, whose fatalError and minorError
 * strings collect messages across all steps and decide the final summary.
 */
using System;
using System.DirectoryServices;
using System.IO;
using Microsoft.Win32;

namespace UOFF
{
    class Program
    {
        /// <summary>
        /// Shared by Init, CreateUserOffline and DeleteUserOffline. It is assigned only in Init's
        /// last stage, and Main enters either mode only when Init returned true, so it is set
        /// whenever those methods run from Main.
        /// </summary>
        static User objUser;

        /// <summary>
        /// Entry point. The action is compared after lowercasing, so "Create" and "CREATE" select
        /// the same branch. Any action other than create or delete does nothing beyond Init; for
        /// xml, Init also writes the settings file.
        /// </summary>
        static void Main(string[] args)
        {
            // Each comparison lowercases the machine name first, so the excluded names match
            // regardless of case.
            if ((Environment.MachineName.ToLower() != "sp01") && (Environment.MachineName.ToLower() != "dc01") && (Environment.MachineName.ToLower() != "devbook.example") && (Environment.MachineName.ToLower() != "devdesk.example"))
            {
                bool flag = false;
                // Fills the Settings fields with defaults before the client root path below is
                // read.
                Settings.SettingsDefault();

                // Verzeichnis anlegen
                if (!Directory.Exists(Settings.UOFFClientRootDirectoryFullPath))
                {
                    Helper.CreateDirectory(Settings.UOFFClientRootDirectoryFullPath);
                    if (flag)
                    {
                        Helper.SetSecurityForUserAccountWithFullControl(Settings.UOFFClientRootDirectoryFullPath, "Administratoren");
                        Helper.SetSecurityForUserAccountWithFullControl(Settings.UOFFClientRootDirectoryFullPath, "SYSTEM");
                    }
                }
                // Init's result replaces flag, so nothing logged above, such as the directory
                // creation, affects whether create or delete runs.
                flag = Init();
                if (flag)
                {
                    if (Settings.UOFFToDo.ToLower() == "create")
                    {
                        CreateUserOffline();
                    }
                    else
                    {
                        if (Settings.UOFFToDo.ToLower() == "delete")
                        {
                            DeleteUserOffline();
                        }
                    }
                }
            }
            else
            {
                Logging.AddListItemToLoggingList("FEHLER", "Programm", "Sie fuehren das Programm auf einem nicht geeigneten Rechner aus!");
            }
        }

        /// <summary>
        /// Runs four stages in order, each only when the previous one left flag true: OS check,
        /// settings, base structure and user object. The closing banner depends on whether
        /// Logging.fatalError is empty, while the return value depends on flag; the two are
        /// evaluated independently.
        /// </summary>
        private static bool Init()
        {
            bool flag = false;


            Logging.AddListItemToLoggingList("INFORMATION", "Initialisierung", "...");
            Logging.AddListItemToLoggingList("INFORMATION", "******************", "********************************************************************************************");
            Logging.AddListItemToLoggingList("INFORMATION", "Programm -> Init()", "Die Grundvoraussetzungen fuer die Installation eines Offlinebenutzers werden initialisiert.*");
            Logging.AddListItemToLoggingList("INFORMATION", "******************", "********************************************************************************************");


            // ProfileExtension returns the literal "notSupported" for an unrecognised system. That
            // value is the only failure this stage detects, and this stage appends to fatalError
            // itself.
            if (OSVersion.ProfileExtension() == "notSupported")
            {
                Logging.AddListItemToLoggingList("FEHLER", "OSVersion", "Das Betriebssystem des Clients wird nicht unterstuetzt! (" + OSVersion.Version + ")");
                Logging.fatalError = Logging.fatalError + "Das Betriebssystem des Clients wird nicht unterstützt!";
                flag = false;
            }
            else
            {
                Logging.AddListItemToLoggingList("INFORMATION", "OSVersion", "Das Betriebsystem wird unterstuetzt. Das ermittelte Betriebssystem lautet: " + OSVersion.Version + ". Die Profilerweiterung ist: " + OSVersion.ProfileExtension());
                flag = true;
            }

            if (flag)
            {
                Logging.AddListItemToLoggingList("INFORMATION", "Program -> Init()", "Die Settings werden ausgelesen und entsprechende Werte gesetzt: ");
                flag = Settings.SetSettings();
                
                // In xml mode Init still goes on to build the base structure and the user object,
                // but Main then matches neither create nor delete.
                if (Settings.UOFFToDo.ToLower() == "xml")
                {
                    Settings.CreateSettingsXML();
                }
            }

            if (flag)
            {
                Logging.AddListItemToLoggingList("INFORMATION", "Program -> Init()", "Die Basisstruktur fuer UOFF wird angelegt: ");
                flag = Helper.CreateDefaultStructureAndFiles();
            }

            if (flag)
            {
                Logging.AddListItemToLoggingList("INFORMATION", "Program -> Init()", "Es wird ein Benutzerobjekt angelegt: ");
                // The User constructor derives all its paths from Settings at this moment, so
                // SetSettings must already have filled them.
                objUser = new User(Settings.UOFFUserName, Settings.UOFFPassword);
            }

            // Success is judged by an empty fatalError. A stage that returned false without
            // appending to fatalError still leads to this banner.
            if (String.IsNullOrEmpty(Logging.fatalError))
            {
                Logging.AddListItemToLoggingList("INFORMATION", "******************", "********************************************************************************************************");
                Logging.AddListItemToLoggingList("INFORMATION", "Programm -> Init()", "Die Grundvoraussetzungen fuer die Installation eines Offlinebenutzers wurden erfolgreich initialisiert.*");
                Logging.AddListItemToLoggingList("INFORMATION", "******************", "********************************************************************************************************");
            }
            else
            {
                Logging.AddListItemToLoggingList("INFORMATION", "******************", "********************************************************************************************************");
                Logging.AddListItemToLoggingList("INFORMATION", "Programm -> Init()", "Die Grundvoraussetzungen fuer die Installation eines Offlinebenutzers sind leider nicht gegeben.       *");
                Logging.AddListItemToLoggingList("INFORMATION", "Programm -> Init()", "Der Offlinebenutzer wird nicht angelegt.                                                               *");
                Logging.AddListItemToLoggingList("INFORMATION", "Programm -> Init()", "Wenden Sie sich gegebenfalls mit dieser Log-Datei an den Support.                                      *");
                Logging.AddListItemToLoggingList("INFORMATION", "******************", "********************************************************************************************************");
            }
            return flag;
        }

        /// <summary>
        /// Runs eight numbered steps, each guarded by flag, so the first failure skips every later
        /// step. After a failing stage, the rollback undoes what earlier stages built, in reverse
        /// order: share, home directory, then account. From step 4 on, the rollback is the full
        /// DeleteUserOffline. Steps 5, 7 and 8 never change flag, so their failures only show
        /// through Logging.
        /// </summary>
        private static void CreateUserOffline()
        {
            bool flag = false;

            Logging.AddListItemToLoggingList("INFORMATION", "*******************************", "*********************************************************");
            Logging.AddListItemToLoggingList("INFORMATION", "Programm -> CreateUserOffline()", "Die Installation des Offlinebenutzers wird durchgefuehrt.");
            Logging.AddListItemToLoggingList("INFORMATION", "*******************************", "*********************************************************");


            Logging.AddListItemToLoggingList("INFORMATION", "Programm -> CreateUserOffline()", "Schritt 1: Es wird ein Account fuer den Offlinebenutzer angelegt.");
            // Also returns true when the account already existed; its password and flags are then
            // reset.
            flag = objUser.CreateUserAccount();

            if (flag)
            {
                // The result is ignored, so failing to grant read and execute on the client root
                // does not stop the installation.
                Helper.SetSecurityForUserAccountWithReadAndExecuteFolderOnly(Settings.UOFFClientRootDirectoryFullPath, objUser.UserAccountFullName);
            }

            if (flag)
            {
                // Full control on the home root is required. A failure records a fatal error and
                // ends the chain.
                flag = Helper.SetSecurityForUserAccountWithFullControl(Settings.UserHomeRootDirectoryFullPath, objUser.UserAccountFullName);
                if (!flag)
                {
                    Logging.fatalError = Logging.fatalError + "Die Berechtigung fuer " + objUser.UserAccountFullName + " konnte nicht auf das Verzeichnis " + Settings.UserHomeRootDirectoryFullPath + " gesetzt werden!";
                }
            }

            if (flag)
            {
                // As with the client root, the result is ignored here.
                Helper.SetSecurityForUserAccountWithReadAndExecuteFolderOnly(Settings.UserProfileRootDirectoryFullPath, objUser.UserAccountFullName);
            }

            if (flag)
            {
                // The new account also needs full control on the current log directory.
                flag = Helper.SetSecurityForUserAccountWithFullControl(Logging.loggingPath, objUser.UserAccountFullName);
                if (!flag)
                {
                    Logging.fatalError = Logging.fatalError + "Die Berechtigung fuer " + objUser.UserAccountFullName + " konnte nicht auf das Verzeichnis " + Logging.loggingPath + " gesetzt werden!";
                }
            }
            // Only the account can exist at this point, so rolling back means deleting it. This
            // also runs when account creation itself failed; DeleteUserAccount then logs a warning
            // for the missing account.
            if (!flag)
            {
                objUser.DeleteUserAccount();
            }

            if (flag)
            {
                Logging.AddListItemToLoggingList("INFORMATION", "Programm -> CreateUserOffline()", "Schritt 2: Es wird ein Homeverzeichnis fuer den Offlinebenutzer angelegt.");
                flag = objUser.CreateUserHomeDirectory();
            }
            // Also reached after any failure in the earlier steps, so the account deletion can run
            // a second time. DeleteUserAccount then only logs that the account does not exist.
            if (!flag)
            {
                objUser.DeleteUserHomeDirectory();
                objUser.DeleteUserAccount();
            }

            if (flag)
            {
                Logging.AddListItemToLoggingList("INFORMATION", "Programm -> CreateUserOffline()", "Schritt 3: Es wird ein Netzwerkfreigabe auf das Homeverzeichnis des Offlinebenutzers angelegt.");
                // The share name comes from UserHomeDirectoryShare. For example, user abc on host
                // PC1 gives \\PC1\abcShare$.
                flag = Helper.CreateShareWithNetShare(objUser.UserName, objUser.UserHomeDirectoryFullPath, objUser.UserHomeDirectoryShare);
            }
            // Rolls back in reverse order of creation: share first, then home directory, then
            // account.
            if (!flag)
            {
                Helper.DeleteShareWithNetShare(objUser.UserName, objUser.UserHomeDirectoryShare, objUser.UserHomeDirectoryFullPath);
                objUser.DeleteUserHomeDirectory();
                objUser.DeleteUserAccount();
            }

            if (flag)
            {
                Logging.AddListItemToLoggingList("INFORMATION", "Programm -> CreateUserOffline()", "Schritt 4: Es wird ein Profil fuer den Offlinebenutzers angelegt.");
                flag = objUser.CreateUserProfile();
            }
            if (!flag)
            {
                // Once a profile is involved, the rollback switches to the full uninstall, which
                // also removes the profile directories and the shared root directories. It also
                // changes Logging.loggingPath.
                DeleteUserOffline();
            }

            if (flag)
            {
                Logging.AddListItemToLoggingList("INFORMATION", "Programm -> CreateUserOffline()", "Schritt 5: Profilanpassungen in der Registry von ntuser werden gegebenfalls vorgenommen.");

                // For a mandatory profile (UOFFUseDefaultProfile false), ntuser is always
                // prepared. With the default profile, it is prepared only when the template
                // directory Helper.UserProfileDirectoryFullPathSource exists.
                if (!Settings.UOFFUseDefaultProfile)
                {
                    Helper.PrepareNTUser(objUser.NTUserFileFullPath);
                }
                else
                {
                    if (Directory.Exists(Helper.UserProfileDirectoryFullPathSource))
                    {
                        Helper.PrepareNTUser(objUser.NTUserFileFullPath);
                    }
                }
            }

            if (flag)
            {
                Logging.AddListItemToLoggingList("INFORMATION", "Programm -> CreateUserOffline()", "Schritt 6: Eine angepasste Benutzer.vbs wird in den Autostart-Ordner kopiert.");
                // The copy result is ignored. Success is judged only by whether Benutzer.vbs is
                // present in the target Startup folder afterwards.
                Helper.CopyDir(objUser.UserProfileStartupDirectoryFullPathSource, objUser.UserProfileStartupDirectoryFullPath, true);

                if (!File.Exists(objUser.UserProfileStartupDirectoryFullPath + @"\Benutzer.vbs"))
                {
                    Logging.AddListItemToLoggingList("FEHLER", "Programm -> CreateUserOffline()", "Die Datei Benutzer.vbs konnte nicht von " + objUser.UserProfileStartupDirectoryFullPathSource + " nach " + objUser.UserProfileStartupDirectoryFullPath + " kopiert werden!");
                    Logging.fatalError += "Die Datei Benutzer.vbs ist nicht erreichbar!";
                    flag = false;
                }
            }

            if (!flag)
            {
                DeleteUserOffline();
            }

            if (flag)
            {
                Logging.AddListItemToLoggingList("INFORMATION", "Programm -> CreateUserOffline()", "Schritt 7: Es werden gegebenenfalls Registry-Anpassungen vorgenommen.");
                // The path is the RegistryFiles folder under the program directory plus the
                // profile extension. For an extension X this gives
                // ProgramFilesDirectoryFullPath\RegistryFiles\X.
                Helper.SetRegistryEntries(Settings.ProgramFilesDirectoryFullPath + @"\" + @"RegistryFiles\" + OSVersion.ProfileExtension());
            }

            if (flag)
            {

                Logging.AddListItemToLoggingList("INFORMATION", "Programm -> CreateUserOffline()", "Schritt 8: Es werden Attribut-Anpassungen vorgenommen.");
                // Marks the program directory as hidden, using the attrib command's +H syntax.
                Helper.SetAttrib(Settings.ProgramFilesDirectoryFullPath, "+H");
            }

            // Four outcomes come from the two error strings. Both empty means full success, and
            // only minorError set means partial success with warnings. fatalError set, with or
            // without minorError, means failure and reports the rollback.
            if ((Logging.fatalError == String.Empty) && (Logging.minorError == String.Empty))
            {
                Logging.AddListItemToLoggingList("INFORMATION", "******************", "**************************************************");
                Logging.AddListItemToLoggingList("INFORMATION", "Programm -> Create", "Der Offlinebenutzer wurde erfolgreich installiert!");
                Logging.AddListItemToLoggingList("INFORMATION", "******************", "**************************************************");
            }
            else
            {
                if ((Logging.fatalError == String.Empty) && (Logging.minorError != String.Empty))
                {
                    Logging.AddListItemToLoggingList("INFORMATION", "******************", "***********************************************************************************");
                    Logging.AddListItemToLoggingList("INFORMATION", "Programm -> Create", "Der Offlinebenutzer wurde in den wesentlichen Punkten installiert!");
                    Logging.AddListItemToLoggingList("WARNUNG", "Programm -> Create", "Es gab aber einige Fehler, welche die Funktionalitaet beeintraechtigen koennten: " + Logging.minorError);
                    Logging.AddListItemToLoggingList("INFORMATION", "******************", "***********************************************************************************");
                }
                else
                {
                    if ((Logging.fatalError != String.Empty) && (Logging.minorError != String.Empty))
                    {
                        Logging.AddListItemToLoggingList("FEHLER", "******************", "*********************************************************************************************");
                        Logging.AddListItemToLoggingList("FEHLER", "Programm -> Create", "Das Programm UOFF.exe hat im Modus CREATE bei der Installation schwerwiegende Fehler gehabt: " + Logging.fatalError);
                        Logging.AddListItemToLoggingList("WARNUNG", "Programm -> Create", "Es gab aber einige Fehler, welche die Funktionalitaet beeintraechtigen koennten: " + Logging.minorError);
                        Logging.AddListItemToLoggingList("FEHLER", "Programm -> Create", "Soweit moeglich wurde die Installation rueckgaengig gemacht!");
                        Logging.AddListItemToLoggingList("FEHLER", "******************", "*********************************************************************************************");
                    }
                    else
                    {
                        Logging.AddListItemToLoggingList("FEHLER", "******************", "*********************************************************************************************");
                        Logging.AddListItemToLoggingList("FEHLER", "Programm -> Create", "Das Programm UOFF.exe hat im Modus CREATE bei der Installation schwerwiegende Fehler gehabt: " + Logging.fatalError);
                        Logging.AddListItemToLoggingList("FEHLER", "Programm -> Create", "Soweit moeglich wurde die Installation rueckgaengig gemacht!");
                        Logging.AddListItemToLoggingList("FEHLER", "******************", "*********************************************************************************************");
                    }
                }
            }
        }

        /// <summary>
        /// Removes everything in reverse order of creation: share, home directory, home root,
        /// profile with extension, profile directory, profile root and finally the account. No step
        /// checks the result of the previous one, so every step runs even after earlier failures.
        /// This lets the method serve as the rollback for partial installs from CreateUserOffline.
        /// </summary>
        private static void DeleteUserOffline()
        {
            // Vorbereitung der Logs in speziellem Verzeichnis
            Logging.loggingPath = @"C:\tmp\LOGS_delete_obvoTix_Offline";

            Logging.AddListItemToLoggingList("INFORMATION", "******************", "***********************************************************************************");
            Logging.AddListItemToLoggingList("INFORMATION", "******************", "***********************************************************************************");
            Logging.AddListItemToLoggingList("INFORMATION", "Programm -> Delete", "Der Offlinebenutzer wird deinstalliert!");
            Logging.AddListItemToLoggingList("INFORMATION", "******************", "***********************************************************************************");

            Logging.AddListItemToLoggingList("INFORMATION", "Programm -> Delete", "Schritt 1: Es wird die Netzwerkfreigabe auf das Homeverzeichnis des Offlinebenutzers entfernt:");
            Helper.DeleteShareWithNetShare(objUser.UserName, objUser.UserHomeDirectoryShare, objUser.UserHomeDirectoryFullPath);

            Logging.AddListItemToLoggingList("INFORMATION", "Programm -> Delete", "Schritt 2: Es wird das UserHomeDirectory geloescht:");
            objUser.DeleteUserHomeDirectory();

            Logging.AddListItemToLoggingList("INFORMATION", "Programm -> Delete", "Schritt 3: Es wird das UserHomeRootDirectory geloescht:");
            // Removes the whole home root directory, not just this user's folder.
            Helper.DeleteUserHomeRootDirectoryFullPath();

            Logging.AddListItemToLoggingList("INFORMATION", "Programm -> Delete", "Schritt 4: Es wird das UserProfileDirectoryWithExtension geloescht:");
            objUser.DeleteUserProfileDirectoryWithExtension();

            Logging.AddListItemToLoggingList("INFORMATION", "Programm -> Delete", "Schritt 5: Es wird das UserProfileDirectory geloescht:");
            // Runs after the directory with the extension, which is a sibling path built from the
            // same base. For example, base P gives P.ext, so both must be removed separately.
            objUser.DeleteUserProfileDirectory();

            Logging.AddListItemToLoggingList("INFORMATION", "Programm -> Delete", "Schritt 6: Es wird das UserProfileRootDirectory geloescht:");
            Helper.DeleteUserProfileRootDirectoryFullPath();

            Logging.AddListItemToLoggingList("INFORMATION", "Programm -> Delete", "Schritt 7: Es wird der UserAcount geloescht:");
            // The account is removed last, after the share and the directories that were granted
            // to it.
            objUser.DeleteUserAccount();
        }
    }
}
