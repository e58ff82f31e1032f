// Stand-in for the local account database of the Windows host (the ADSI WinNT provider of
// System.DirectoryServices), used off Windows. Accounts and groups are files in the folder named
// by UOFF_LOCAL_ACCOUNTS (default: LocalAccounts in the working folder): NAME.user holds the
// password and the Put values as key=value lines, NAME.group the paths of its members. The groups
// Administratoren and Benutzer always exist.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace System.DirectoryServices
{
    public class DirectoryEntry
    {
        internal readonly string file;
        // SetPassword and Put are held until CommitChanges, as ADSI does with a new account.
        private readonly Dictionary<string, string> changes = new Dictionary<string, string>();

        public DirectoryEntry(string path) : this(path, null)
        {
        }

        internal DirectoryEntry(string path, string _file)
        {
            Path = path;
            file = _file;
        }

        public string Path { get; private set; }

        public DirectoryEntries Children
        {
            get { return new DirectoryEntries(this); }
        }

        public object Invoke(string methodName, params object[] args)
        {
            switch (methodName)
            {
                case "SetPassword":
                    changes["Password"] = args[0].ToString();
                    break;
                case "Put":
                    changes[args[0].ToString()] = args[1].ToString();
                    break;
                case "Add":
                    File.AppendAllLines(file, new[] { args[0].ToString() });
                    break;
                default:
                    throw new COMException("Unknown name: " + methodName);
            }
            return null;
        }

        public void CommitChanges()
        {
            Dictionary<string, string> values = File.Exists(file)
                ? File.ReadAllLines(file).Select(line => line.Split(new[] { '=' }, 2)).ToDictionary(pair => pair[0], pair => pair[1])
                : new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> change in changes)
            {
                values[change.Key] = change.Value;
            }
            File.WriteAllLines(file, values.Select(value => value.Key + "=" + value.Value));
            changes.Clear();
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }

    public class DirectoryEntries
    {
        private readonly DirectoryEntry parent;
        private readonly string folder = Environment.GetEnvironmentVariable("UOFF_LOCAL_ACCOUNTS") ?? "LocalAccounts";

        internal DirectoryEntries(DirectoryEntry _parent)
        {
            parent = _parent;
            Directory.CreateDirectory(folder);
            foreach (string group in new[] { "Administratoren", "Benutzer" })
            {
                if (!File.Exists(FileOf(group, "group")))
                {
                    File.WriteAllText(FileOf(group, "group"), string.Empty);
                }
            }
        }

        private string FileOf(string name, string schemaClassName)
        {
            return System.IO.Path.Combine(folder, name + "." + schemaClassName);
        }

        public DirectoryEntry Add(string name, string schemaClassName)
        {
            return new DirectoryEntry(parent.Path.Replace(",computer", string.Empty) + "/" + name, FileOf(name, schemaClassName));
        }

        public DirectoryEntry Find(string name, string schemaClassName)
        {
            if (!File.Exists(FileOf(name, schemaClassName)))
            {
                throw new COMException("The " + schemaClassName + " name could not be found: " + name);
            }
            return Add(name, schemaClassName);
        }

        // Removing an account also ends its group memberships.
        public void Remove(DirectoryEntry entry)
        {
            File.Delete(entry.file);
            foreach (string group in Directory.GetFiles(folder, "*.group"))
            {
                File.WriteAllLines(group, File.ReadAllLines(group).Where(member => member != entry.Path).ToArray());
            }
        }
    }
}
