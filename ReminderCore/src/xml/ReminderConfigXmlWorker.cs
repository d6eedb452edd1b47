/*
 * Loads and saves the config type as XML through XmlSerializer, with a file path for each call.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using ReminderCore.xml;

namespace ReminderCore.xml
{
    class ReminderConfigXmlWorker
    {
        /// <summary>
        /// The stream is closed also when deserialization throws. A missing file throws
        /// FileNotFoundException.
        /// </summary>
        public static config LoadXml(String path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(config));
            using (Stream reader = new FileStream(path, FileMode.Open))
            {
                config reminderConfig = (config)serializer.Deserialize(reader);
                reader.Close();
                return reminderConfig;
            }
        }

        public static void SaveXml(String path, config reminderConfig)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(config));
            // FileMode.Create creates the file, or truncates an existing one, before the
            // serializer writes the whole config to it.
            Stream writer = new FileStream(path, FileMode.Create);
            serializer.Serialize(writer, reminderConfig);
            writer.Close();
        }

    }
}
