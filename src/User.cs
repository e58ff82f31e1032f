/*
 * Represents the local offline user. The constructor derives the account name, home path, share
 * path, profile paths, startup folder paths and ntuser file path from the user name, Settings and
 * OSVersion, logging each result. The order matters because later paths build on earlier ones: the
 * extension path uses the profile path, and the startup and ntuser paths use the extension path.
 * The public Create and Delete methods then act on these fixed paths through Helper and
 * System.DirectoryServices with the WinNT provider. They return a bool and append to
 * Logging.fatalError or minorError on failure.
 */
using System;
using System.Collections.Generic;

namespace UOFF
{
    class User
    {
        #region Klassenattribute

        public string UserName { get; private set; }

        public string UserAccountFullName { get; private set; }

        public string Password { get; private set; }

        public string UserHomeDirectoryFullPath { get; private set; }

        public string UserHomeDirectoryShare { get; private set; }

        public string UserProfileDirectoryFullPath { get; private set; }

        public string UserProfileDirectoryWithExtensionFullPath { get; private set; }

        public string UserProfileDirectoryWithExtensionFullPathSource { get; private set; }

        public string UserProfileStartupDirectoryFullPathSource { get; private set; }

        public string UserProfileStartupDirectoryFullPath { get; private set; }

        public string NTUserFileFullPath { get; private set; }

        #endregion


        #region Konstruktor der Klasse User

        /// <summary>
        /// The setters' bool results are not checked; each setter logs its own outcome. The call
        /// order is required, because SetUserProfileDirectoryWithExtensionFullPath reads
        /// UserProfileDirectoryFullPath, and the startup and ntuser setters read the extension
        /// path.
        /// </summary>
        public User(string _userName, string uOFFPassword)
        {
            UserName = _userName;
            Password = Settings.UOFFPassword;
            SetUserAccountFullName();
            SetUserHomeDirectoryFullPath();
            SetUserHomeDirectoryShare();
            SetUserProfileDirectoryFullPath();
            SetUserProfileDirectoryWithExtensionFullPath();
            SetUserProfileStartupDirectoryWithPath();
            SetNTUserFileFullPath();
        }

        #endregion


        #region Setzen der Attribute
        /// <summary>
        /// Builds the MACHINE\name form used for the ACL helpers. For example, machine PC1 and user
        /// abc give PC1\abc. An empty name leaves the property unset and returns false.
        /// </summary>
        private bool SetUserAccountFullName()
        {
            if (!String.IsNullOrEmpty(UserName))
            {

                UserAccountFullName = Environment.MachineName + "\\" + UserName;

                Logging.AddListItemToLoggingList("INFORMATION", "SetUserAccountFullName", "Die Vorgabe fuer den UserAccountFullName lautet: " + UserAccountFullName);
                return true;
            }
            else
            {
                Logging.AddListItemToLoggingList("FEHLER", "SetUserAccountFullName", "Die Vorgabe fuer den UserAccountFullName kann nicht gesetzt werden, da der UserName nicht existiert oder leer ist: " + UserAccountFullName);
                return false;
            }
        }


        /// <summary>
        /// Needs both the home root and the user name. For example, root D:\Home and user abc give
        /// D:\Home\abc.
        /// </summary>
        private bool SetUserHomeDirectoryFullPath()
        {
            if (!String.IsNullOrEmpty(Settings.UserHomeRootDirectoryFullPath) && !String.IsNullOrEmpty(UserName))
            {
                UserHomeDirectoryFullPath = Settings.UserHomeRootDirectoryFullPath + @"\" + UserName;

                Logging.AddListItemToLoggingList("INFORMATION", "SetUserHomeDirectoryFullPath", "Die Vorgabe fuer das UserHomeDirectory lautet: " + UserHomeDirectoryFullPath);
                return true;
            }
            else
            {
                Logging.AddListItemToLoggingList("FEHLER", "SetUserHomeDirectoryFullPath", "Die Vorgabe fuer das UserHomeDirectory konnte nicht gesetzt werden: " + UserHomeDirectoryFullPath);
                return false;
            }
        }

        /// <summary>
        /// The trailing $ on a Windows share name hides the share from network browsing. For
        /// example, host PC1 and user abc give \\PC1\abcShare$.
        /// </summary>
        private bool SetUserHomeDirectoryShare()
        {
            if (!String.IsNullOrEmpty(UserName))
            {
                UserHomeDirectoryShare = @"\\" + Environment.MachineName + @"\" + UserName + @"Share$";

                Logging.AddListItemToLoggingList("INFORMATION", "SetUserHomeDirectoryShare", "Die Vorgabe fuer das UserHomeDirectoryShare-Verzeichnis lautet " + UserHomeDirectoryShare);
                return true;
            }
            else
            {
                Logging.AddListItemToLoggingList("FEHLER", "SetUserHomeDirectoryShare", "Die Vorgabe fuer das UserHomeDirectoryShare-Verzeichnis konnte nicht gesetzt werden: " + UserHomeDirectoryShare);
                return false;
            }
        }

        /// <summary>
        /// The profile path is keyed by UOFFSchoolType, not by user name. Every user created with
        /// the same school type gets the same profile path. Always returns true.
        /// </summary>
        private bool SetUserProfileDirectoryFullPath()
        {
            UserProfileDirectoryFullPath = Settings.UserProfileRootDirectoryFullPath + @"\" + Settings.UOFFSchoolType;

            Logging.AddListItemToLoggingList("INFORMATION", "SetUserProfileDirectoryFullPath", "Der Pfad fuer das Profil ist " + UserProfileDirectoryFullPath);
            return true;
        }

        /// <summary>
        /// For a supported system, the extension is appended with a dot. For example, profile path
        /// P and extension X give P.X. For an unsupported system the plain profile path is used and
        /// the method returns false.
        /// </summary>
        private bool SetUserProfileDirectoryWithExtensionFullPath()
        {
            bool flag;
            if (OSVersion.ProfileExtension() == "notSupported")
            {
                UserProfileDirectoryWithExtensionFullPath = UserProfileDirectoryFullPath;

                flag = false;
            }
            else
            {
                UserProfileDirectoryWithExtensionFullPath = UserProfileDirectoryFullPath + "." + OSVersion.ProfileExtension();

                flag = true;
            }
            Logging.AddListItemToLoggingList("INFORMATION", "SetUserProfileDirectoryWithExtensionFullPath", "Der Zielpfad fuer das Profil ist " + UserProfileDirectoryWithExtensionFullPath);

            return flag;
        }

        /// <summary>
        /// In Windows, ntuser.man marks a mandatory profile and ntuser.dat a normal one. The choice
        /// follows UOFFUseDefaultProfile, and both files sit in the extension directory.
        /// </summary>
        private bool SetNTUserFileFullPath()
        {
            bool flag = true;
            if (!Settings.UOFFUseDefaultProfile)
            {
                NTUserFileFullPath = UserProfileDirectoryWithExtensionFullPath + @"\" + "ntuser.man";
            }
            else
            {
                NTUserFileFullPath = UserProfileDirectoryWithExtensionFullPath + @"\" + "ntuser.dat";
            }

            Logging.AddListItemToLoggingList("INFORMATION", "SetNTUserFileFullPath", "Die Vorgabe fuer die NTUser-Datei ist " + NTUserFileFullPath);
            return flag;
        }



        /// <summary>
        /// The source is the Startup folder under the program directory. The target is the roaming
        /// Startup folder inside the extension profile directory.
        /// </summary>
        private bool SetUserProfileStartupDirectoryWithPath()
        {
            UserProfileStartupDirectoryFullPathSource = Settings.ProgramFilesDirectoryFullPath + @"\" + "Startup";
            UserProfileStartupDirectoryFullPath = UserProfileDirectoryWithExtensionFullPath + @"\" + @"AppData\Roaming\Microsoft\Windows\Start Menu\Programs\Startup";

            Logging.AddListItemToLoggingList("INFORMATION", "SetUserProfileStartupDirectoryWithPath", "Quelle: " + UserProfileStartupDirectoryFullPathSource + " ; Ziel: " + UserProfileStartupDirectoryFullPath);

            return true;
        }
        #endregion


        #region Methoden der Klasse User
        /// <summary>
        /// Creates the account only when it is missing. Whether creation threw or not, success is
        /// then decided by a second existence check. A pre-existing account therefore counts as
        /// success after its password, flags and profile path are reset. An exception after
        /// CommitChanges, for example while adding the group, is logged but still yields true
        /// because the account exists.
        /// </summary>
        public bool CreateUserAccount()
        {
            bool flag = false;

            if (!Helper.DoesUserAccountExists(UserName))
            {
                try
                {
                    // Binds to the local machine's account database through the WinNT provider.
                    System.DirectoryServices.DirectoryEntry ad = new System.DirectoryServices.DirectoryEntry("WinNT://" + Environment.MachineName + ",computer");
                    System.DirectoryServices.DirectoryEntry newUser = ad.Children.Add(UserName, "user");
                    newUser.Invoke("SetPassword", new object[] { Password });
                    newUser.Invoke("Put", new object[] { "Description", "Lokaler Benutzer fuer obvoTix_UOFF" });
                    // Stores the profile path without the extension. The OS-specific extension
                    // directory is created separately in CreateUserProfile.
                    newUser.Invoke("Put", new object[] { "Profile", UserProfileDirectoryFullPath });
                    newUser.Invoke("Put", new object[] { "userFlags", Helper.SetUserAccountFlags() });
                    // The account is saved before group membership is added, because the group's
                    // Add call takes the new user's ADsPath.
                    newUser.CommitChanges();

                    System.DirectoryServices.DirectoryEntry grp;

                    // The groups are looked up under their German built-in names. If Find does not
                    // locate one, it throws and the catch below logs the message.
                    if (Settings.UOFFUserIsLocalAdmin)
                    {
                        grp = ad.Children.Find("Administratoren", "group");
                    }
                    else
                    {
                        grp = ad.Children.Find("Benutzer", "group");
                    }

                    if (grp != null) { grp.Invoke("Add", new object[] { newUser.Path.ToString() }); }
                }
                catch (System.Exception x)
                {
                    Logging.AddListItemToLoggingList("FEHLER", "CreateUserAccount", "CreateUserAccount: " + x.Message);
                    flag = false;
                }
            }

            if (Helper.DoesUserAccountExists(UserName))
            {
                Helper.ResetUserPasswordAndFlags(UserName, Password, UserProfileDirectoryFullPath);

                Logging.AddListItemToLoggingList("INFORMATION", "CreateUserAccount", "Der Benutzer " + UserName + " wurde erfolgreich angelegt.");
                flag = true;
            }
            else
            {
                Logging.AddListItemToLoggingList("FEHLER", "CreateUserAccount", "Der Benutzer " + UserName + " konnte nicht angelegt werden!");
                Logging.fatalError = Logging.fatalError + "Das Anlegen des Accounts " + UserName + " war unvollstaendig oder fehlerhaft!";
                flag = false;
            }

            return flag;
        }

        /// <summary>
        /// Returns true when the account was removed or did not exist. Returns false when the
        /// removal threw or when no local machine entry was obtained.
        /// </summary>
        public bool DeleteUserAccount()
        {
            bool flag = false;

            System.DirectoryServices.DirectoryEntry localMachine = Helper.GetLocalMachineEntry();

            if (localMachine != null)
            {
                if (Helper.DoesUserAccountExists(UserName))
                {
                    try
                    {
                        System.DirectoryServices.DirectoryEntry objUserEntry =
                            localMachine.Children.Find(UserName, "user");

                        // Removing the entry from the machine's children deletes the account. The
                        // found entry is then closed and disposed, followed by the machine entry
                        // below.
                        localMachine.Children.Remove(objUserEntry);
                        objUserEntry.Close();
                        objUserEntry.Dispose();

                        Logging.AddListItemToLoggingList("INFORMATION", "DeleteUserAccount", "Der Benutzer " + UserName + "wurde erfolgreich geloescht.");
                        flag = true;
                    }
                    catch (System.Exception x)
                    {
                        Logging.AddListItemToLoggingList("FEHLER", "DeleteUserAccount", "DeleteUserAccount: " + x.Message);
                        flag = false;
                    }
                }
                else
                {
                    Logging.AddListItemToLoggingList("WARNUNG", "DeleteUserAccount", "Der Benutzer " + UserName + " existiert nicht!");
                    flag = true;
                }
                localMachine.Close();
                localMachine.Dispose();
            }
            return flag;
        }

        

        /// <summary>
        /// Reuses an existing directory. Grants full control to Administratoren, SYSTEM and the
        /// user account, but only the user's grant decides the result and adds to fatalError.
        /// </summary>
        public bool CreateUserHomeDirectory()
        {
            bool flag = false;
            bool flag2 = false;
            if (!System.IO.Directory.Exists(UserHomeDirectoryFullPath))
            {
                Helper.CreateDirectory(UserHomeDirectoryFullPath);
            }
            if (System.IO.Directory.Exists(UserHomeDirectoryFullPath))
            {
                Logging.AddListItemToLoggingList("INFORMATION", "CreateUserHomeDirectory", "Das Verzeichnis " + UserHomeDirectoryFullPath + " wurde erfolgreich angelegt.");
                flag = true;
                Helper.SetSecurityForUserAccountWithFullControl(UserHomeDirectoryFullPath, "Administratoren");
                Helper.SetSecurityForUserAccountWithFullControl(UserHomeDirectoryFullPath, "SYSTEM");
                flag2 = Helper.SetSecurityForUserAccountWithFullControl(UserHomeDirectoryFullPath, UserAccountFullName);
                if (!flag2)
                {
                    Logging.fatalError = Logging.fatalError + "Die Berechtigung fuer " + UserAccountFullName + " konnte nicht auf das Verzeichnis " + UserHomeDirectoryFullPath + " gesetzt werden!";
                    flag = false;
                }
            }
            else
            {
                Logging.AddListItemToLoggingList("FEHLER", "CreateUserHomeDirectory", "Das Verzeichnis " + UserHomeDirectoryFullPath + " wurde nicht angelegt.");
                Logging.fatalError = Logging.fatalError + "Das Verzeichnis " + UserHomeDirectoryFullPath + " wurde nicht angelegt!";
                flag = false;
            }
            return flag;
        }
        /// <summary>
        /// The result is whatever Helper.DeleteDirectory reports for the home path.
        /// </summary>
        public bool DeleteUserHomeDirectory()
        {
            bool flag = false;
            Logging.AddListItemToLoggingList("INFORMATION", "DeleteUserHomeDirectory", "Es wird versucht, das UserHomeDirectory zu loeschen.");

            flag = Helper.DeleteDirectory(UserHomeDirectoryFullPath);
            return flag;
        }

        /// <summary>
        /// Same pattern as CreateUserHomeDirectory, applied to the profile path without the
        /// extension: create if missing, grant three full-control entries, and let only the user's
        /// grant decide the result.
        /// </summary>
        public bool CreateUserProfileDirectory()
        {
            bool flag = false;
            bool flag2 = false;
            if (!System.IO.Directory.Exists(UserProfileDirectoryFullPath))
            {
                Helper.CreateDirectory(UserProfileDirectoryFullPath);
            }
            if (System.IO.Directory.Exists(UserProfileDirectoryFullPath))
            {
                Logging.AddListItemToLoggingList("INFORMATION", "CreateUserProfileDirectory", "Das Verzeichnis " + UserProfileDirectoryFullPath + " wurde erfolgreich angelegt.");
                flag = true;

                Helper.SetSecurityForUserAccountWithFullControl(UserProfileDirectoryFullPath, "Administratoren");
                Helper.SetSecurityForUserAccountWithFullControl(UserProfileDirectoryFullPath, "SYSTEM");
                flag2 = Helper.SetSecurityForUserAccountWithFullControl(UserProfileDirectoryFullPath, UserAccountFullName);
                if (!flag2)
                {
                    Logging.fatalError = Logging.fatalError + "Die Berechtigung fuer " + UserAccountFullName + " konnte nicht auf das Verzeichnis " + UserProfileDirectoryFullPath + " gesetzt werden!";
                    flag = false;
                }
            }
            else
            {
                Logging.AddListItemToLoggingList("FEHLER", "CreateUserProfileDirectory", "Das Verzeichnis " + UserProfileDirectoryFullPath + " wurde nicht angelegt.");
                Logging.fatalError = Logging.fatalError + "Das Verzeichnis " + UserProfileDirectoryFullPath + " wurde nicht angelegt!";
                flag = false;
            }

            return flag;
        }
        /// <summary>
        /// The result is whatever Helper.DeleteDirectory reports for the profile path without the
        /// extension.
        /// </summary>
        public bool DeleteUserProfileDirectory()
        {
            bool flag = false;
            Logging.AddListItemToLoggingList("INFORMATION", "DeleteUserProfileDirectory", "Es wird versucht, das UserProfileDirectory zu loeschen.");

            flag = Helper.DeleteDirectory(UserProfileDirectoryFullPath);
            return flag;
        }

        /// <summary>
        /// Creates the extension profile directory with the same three grants. If
        /// Helper.SetUserProfileSource reports a template, the template is copied in, and the copy
        /// result alone becomes the return value; a failed copy is recorded as a minor error.
        /// Without a template, the return value reflects the directory and permission checks.
        /// </summary>
        public bool CreateUserProfile()
        {
            bool flag = false;
            if (!System.IO.Directory.Exists(UserProfileDirectoryWithExtensionFullPath))
            {
                Helper.CreateDirectory(UserProfileDirectoryWithExtensionFullPath);
            }
            if (System.IO.Directory.Exists(UserProfileDirectoryWithExtensionFullPath))
            {
                Logging.AddListItemToLoggingList("INFORMATION", "CreateUserProfile", "Das Verzeichnis " + UserProfileDirectoryWithExtensionFullPath + " wurde erfolgreich angelegt.");
                flag = true;
                Helper.SetSecurityForUserAccountWithFullControl(UserProfileDirectoryWithExtensionFullPath, "Administratoren");
                Helper.SetSecurityForUserAccountWithFullControl(UserProfileDirectoryWithExtensionFullPath, "SYSTEM");
                flag = Helper.SetSecurityForUserAccountWithFullControl(UserProfileDirectoryWithExtensionFullPath, UserAccountFullName);
                if (!flag)
                {
                    Logging.fatalError = Logging.fatalError + "Die Berechtigung fuer " + UserAccountFullName + " konnte nicht auf das Verzeichnis " + UserProfileDirectoryWithExtensionFullPath + " gesetzt werden!";
                    flag = false;
                }
            }
            else
            {
                Logging.AddListItemToLoggingList("FEHLER", "CreateUserProfile", "Das Verzeichnis " + UserProfileDirectoryWithExtensionFullPath + " wurde nicht angelegt.");
                Logging.fatalError = Logging.fatalError + "Das Verzeichnis " + UserProfileDirectoryWithExtensionFullPath + " wurde nicht angelegt!";
                flag = false;
            }
            if (Helper.SetUserProfileSource())
            {
                flag = Helper.CopyDir(Helper.UserProfileDirectoryFullPathSource, UserProfileDirectoryWithExtensionFullPath, true);
                if (!flag)
                {
                    Logging.AddListItemToLoggingList("WARNUNG", "CopyProfileFiles", "Die Profilvorlage konnte nicht von " + Helper.UserProfileDirectoryFullPathSource + " nach " + UserProfileDirectoryWithExtensionFullPath + " kopiert werden, deshalb wird ein lokales leeres unverbindliches Profil angelegt!");
                    Logging.minorError += "Die Profilvorlage konnte nicht kopiert werden, deshalb wird ein lokales leeres unverbindliches Profil angelegt!";
                }
                return flag;
            }
            Logging.AddListItemToLoggingList("INFORMATION", "CopyProfileFiles", "Es ist keine Profilvorlage erreichbar, deshalb wird ein lokales unverbindliches Profil angelegt!");

            return flag;
        }

        /// <summary>
        /// Deletes the OS-specific profile directory, for example P.X, through
        /// Helper.DeleteDirectory and returns its result.
        /// </summary>
        public bool DeleteUserProfileDirectoryWithExtension()
        {
            bool flag = false;
            Logging.AddListItemToLoggingList("INFORMATION", "DeleteUserProfileDirectoryWithExtension", "Es wird versucht, das UserProfileDirectoryWithExtension zu loeschen.");

            flag = Helper.DeleteDirectory(UserProfileDirectoryWithExtensionFullPath);
            return flag;
        }

        #endregion

    }
}
