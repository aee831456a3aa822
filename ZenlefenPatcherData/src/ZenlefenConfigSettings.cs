using System.Xml;

namespace Zenlefen.Utilities
{
    /// <summary>
    /// Reads and writes the appSettings of a .NET .config file:
    /// &lt;configuration&gt;&lt;appSettings&gt;&lt;add key="..." value="..."/&gt;.
    /// </summary>
    public static class ZenlefenConfigSettings
    {
        static XmlElement FindSetting(XmlDocument doc, string key)
        {
            foreach (XmlElement add in doc.SelectNodes("/configuration/appSettings/add"))
            {
                if (add.GetAttribute("key") == key)
                    return add;
            }
            return null;
        }

        /// <summary>
        /// Null when the file or the key is missing.
        /// </summary>
        public static string ReadSetting(string file, string key)
        {
            if (!System.IO.File.Exists(file))
                return null;
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            XmlElement add = FindSetting(doc, key);
            return add == null ? null : add.GetAttribute("value");
        }

        /// <summary>
        /// Adds the key or replaces its value, and saves the file.
        /// </summary>
        public static void WriteSetting(string file, string key, string value)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            XmlElement add = FindSetting(doc, key);
            if (add == null)
            {
                add = doc.CreateElement("add");
                add.SetAttribute("key", key);
                doc.SelectSingleNode("/configuration/appSettings").AppendChild(add);
            }
            add.SetAttribute("value", value);
            doc.Save(file);
        }
    }
}
