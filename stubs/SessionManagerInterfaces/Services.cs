// Stand-in for the support tool's services: the host program is not available here, so these
// interfaces hold only the members that the plug-in calls, and the classes below do their work on
// the local file system and on Mono's registry.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;

namespace torneTec.SessionManagerInterfaces.Support.Services
{
    public interface IFileListService
    {
        string[] RootFolders { set; }
        string[] SearchPatterns { set; }
        bool SearchRecursively { set; }
        IEnumerable<string> Files { get; }
        string DisplayRepresentation { get; }
        string XMLRepresentation { get; }
    }

    public interface IDependencyInfoService : ICollectSupportInformation
    {
        string[] RootFolders { set; }
        string[] SearchPatterns { set; }
        bool SearchRecursively { set; }
        string DisplayRepresentation { get; }
        string XMLRepresentation { get; }
    }

    public interface IRegistryInfoService
    {
        string[] RegistryKeys { set; }
        string DisplayRepresentation { get; }
        string XMLRepresentation { get; }
    }

    /// <summary>
    /// The service provider that the support tool passes to a support plug-in: every call gives a
    /// new service object, since each collector sets its own folders or keys.
    /// </summary>
    public class SupportServiceProvider : IServiceProvider
    {
        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IFileListService))
                return new FileListService();
            if (serviceType == typeof(IDependencyInfoService))
                return new DependencyInfoService();
            if (serviceType == typeof(IRegistryInfoService))
                return new RegistryInfoService();
            return null;
        }
    }

    /// <summary>
    /// The files directly in each root folder (or in all its subfolders) that match a pattern.
    /// </summary>
    public class FileListService : IFileListService
    {
        public string[] RootFolders { get; set; } = new string[0];
        public string[] SearchPatterns { get; set; } = new string[0];
        public bool SearchRecursively { get; set; }

        public IEnumerable<string> Files
        {
            get
            {
                SearchOption option = SearchRecursively ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                return RootFolders.Where(Directory.Exists)
                    .SelectMany(folder => SearchPatterns.SelectMany(pattern => Directory.GetFiles(folder, pattern, option)))
                    .Distinct().ToList();
            }
        }

        public string DisplayRepresentation
        {
            get { return string.Join(Environment.NewLine, Files); }
        }

        public string XMLRepresentation
        {
            get { return new XElement("Files", Files.Select(file => new XElement("File", file))).ToString(); }
        }
    }

    /// <summary>
    /// The same search as the file list, done on CollectNow, with each file's version resource.
    /// </summary>
    public class DependencyInfoService : IDependencyInfoService
    {
        private readonly FileListService search = new FileListService();
        private List<string> files = new List<string>();

        public string[] RootFolders { set { search.RootFolders = value; } }
        public string[] SearchPatterns { set { search.SearchPatterns = value; } }
        public bool SearchRecursively { set { search.SearchRecursively = value; } }
        public bool IsCollected { get; private set; }

        public void CollectNow()
        {
            files = search.Files.ToList();
            IsCollected = true;
        }

        private static string FileVersion(string file)
        {
            string version = FileVersionInfo.GetVersionInfo(file).FileVersion;
            return string.IsNullOrEmpty(version) ? "0.0.0.0" : version;
        }

        public string DisplayRepresentation
        {
            get
            {
                return string.Join(Environment.NewLine, files.Select(file => string.Format(
                    "File: {0}, File version: {1}, Size: {2} bytes", file, FileVersion(file), new FileInfo(file).Length)));
            }
        }

        public string XMLRepresentation
        {
            get
            {
                return new XElement("Dependencies", files.Select(file => new XElement("File",
                    new XAttribute("Path", file), new XAttribute("FileVersion", FileVersion(file))))).ToString();
            }
        }
    }

    /// <summary>
    /// Lists registry keys given by their full names with their values, and the missing keys.
    /// </summary>
    public class RegistryInfoService : IRegistryInfoService
    {
        private static readonly Dictionary<string, RegistryKey> Hives = new Dictionary<string, RegistryKey>
        {
            { "HKEY_CLASSES_ROOT", Registry.ClassesRoot },
            { "HKEY_CURRENT_USER", Registry.CurrentUser },
            { "HKEY_LOCAL_MACHINE", Registry.LocalMachine },
            { "HKEY_USERS", Registry.Users },
            { "HKEY_CURRENT_CONFIG", Registry.CurrentConfig }
        };

        public string[] RegistryKeys { get; set; } = new string[0];

        private static RegistryKey Open(string fullKey)
        {
            int separator = fullKey.IndexOf('\\');
            RegistryKey hive;
            if (separator < 0 || !Hives.TryGetValue(fullKey.Substring(0, separator), out hive))
                return null;
            return hive.OpenSubKey(fullKey.Substring(separator + 1));
        }

        private IEnumerable<XElement> Keys
        {
            get
            {
                foreach (string fullKey in RegistryKeys)
                {
                    using (RegistryKey key = Open(fullKey))
                    {
                        yield return key == null
                            ? new XElement("Key", new XAttribute("Name", fullKey), new XAttribute("Exists", false))
                            : new XElement("Key", new XAttribute("Name", fullKey), new XAttribute("Exists", true),
                                key.GetValueNames().Select(name => new XElement("Value", new XAttribute("Name", name), key.GetValue(name))));
                    }
                }
            }
        }

        public string DisplayRepresentation
        {
            get
            {
                List<string> lines = new List<string>();
                foreach (XElement key in Keys)
                {
                    string name = key.Attribute("Name").Value;
                    if ((bool)key.Attribute("Exists"))
                    {
                        lines.Add("Key: " + name);
                        lines.AddRange(key.Elements().Select(value => string.Format("\t{0} = {1}", value.Attribute("Name").Value, value.Value)));
                    }
                    else
                    {
                        lines.Add(string.Format("Key: {0} not found", name));
                    }
                }
                return string.Join(Environment.NewLine, lines);
            }
        }

        public string XMLRepresentation
        {
            get { return new XElement("Registry", Keys).ToString(); }
        }
    }
}
