/*
 * Reads and writes userConfList.xml as a configs object through XmlSerializer. LoadXml throws if
 * the file is missing, and SaveXml replaces any existing file.
 */
using System;
using System.Xml.Serialization;
using System.IO;

namespace ReminderCore.xml
{
    class UserConfigXmlWorker
    {
        public static configs LoadXml(String path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(configs));
            using (Stream reader = new FileStream(path, FileMode.Open))
            {
                configs userConfigs = (configs)serializer.Deserialize(reader);
                reader.Close();
                return userConfigs;
            }
        }

        public static void SaveXml(String path, configs userConfigs)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(configs));
            Stream writer = new FileStream(path, FileMode.Create);
            serializer.Serialize(writer, userConfigs);
            writer.Close();
        }
    }
}
