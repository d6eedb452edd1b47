/*
 * The shape of userConfList.xml. Because the arrays use XmlElement, repeated configList and config
 * elements appear directly under their parents without wrapper elements. numberConfig is read from
 * an attribute.
 */
using System.Xml.Serialization;

namespace ReminderCore.xml
{
    /// <summary>userConfList.xml: the user's connection settings, one config per numberConfig.</summary>
    [XmlRoot("configs")]
    public class configs
    {
        [XmlElement("configList")]
        public configsConfigList[] Items;
    }

    public class configsConfigList
    {
        [XmlElement("config")]
        public configsConfigListConfig[] config;
    }

    public class configsConfigListConfig
    {
        [XmlAttribute] public string numberConfig;
        public string url;
        public string login;
        public string password;
        public string domain;
        /// <summary>
        /// Flags and the port are kept as the file's text; converting them is left to the code
        /// reading this class.
        /// </summary>
        public string proxyEnabled;
        public string proxyHost;
        public string proxyLogin;
        public string proxyPort;
        public string proxyPassword;
        public string useWindowsLogin;
    }
}
