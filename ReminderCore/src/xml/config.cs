/*
 * Serialized form of assistantConf.xml, with every setting kept as text.
 */
using System.Xml.Serialization;

namespace ReminderCore.xml
{
    /// <summary>assistantConf.xml: the reminder's own settings.</summary>
    [XmlRoot("config")]
    public class config
    {
        public string browser;
        public string locale;
        public string periodisitySynch;
    }
}
