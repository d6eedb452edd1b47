/*
 * Reads and writes notification lists as XML. The Notifications root holds one notification
 * element per item with state, time and user attributes. Inside it, a notice element carries id,
 * date and description, and a card element inside notice carries id, url and description. LoadXml
 * goes by element order, not nesting, filling the latest Notification. SaveXml writes the same
 * shape, and dates go through DateTime.ToString and DateTime.Parse.
 */
using System.Collections.Generic;
using System.Xml;

namespace ReminderCore.notification
{
    public class NotificationsXml
    {
        /// <summary>
        /// Element and attribute names shared by LoadXml and SaveXml; changing one changes the file
        /// format for both reading and writing.
        /// </summary>
        private static string NOTIFICATIONS = "Notifications";

        private static string NOTIFICATION = "notification";

        private static string STATE = "state";

        private static string TIME = "time";

        private static string NOTICE = "notice";

        private static string ID = "id";

        private static string DATE = "date";

        private static string DESCRIPTION = "description";

        private static string CARD = "card";

        private static string URL = "url";

        private static string USER = "user";

        public static List<Notification> LoadXml(string path)
        {
            // Stays null unless a Notifications element is read, so a file without that root
            // returns null rather than an empty list.
            List<Notification> notifications = null;
            // The item being filled; it is added to the list only when the next notification
            // element starts or after the loop ends.
            Notification notification = null;
            using (XmlReader reader = XmlReader.Create(path))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name.Equals(NOTIFICATIONS))
                        {
                            notifications = new List<Notification>();
                        }
                        else if (reader.Name.Equals(NOTIFICATION))
                        {
                            // Adds the previous item before starting a new one, so later notice
                            // and card elements always apply to the newest notification.
                            if (notification != null)
                                notifications.Add(notification);
                            notification = new Notification();
                            string state = reader.GetAttribute(STATE);
                            // A missing or unrecognised state value, e.g. "Deleted", loads as Old.
                            if (state != null && state.Equals(Notification.States.New.ToString()))
                                notification.State = Notification.States.New;
                            else if (state != null && state.Equals(Notification.States.Postpane.ToString()))
                                notification.State = Notification.States.Postpane;
                            else
                                notification.State = Notification.States.Old;
                            // A missing time attribute makes DateTime.Parse throw, which ends the
                            // whole load.
                            notification.Time = System.DateTime.Parse(reader.GetAttribute(TIME));
                            notification.User = reader.GetAttribute(USER);
                        }
                        else if (reader.Name.Equals(NOTICE))
                        {
                            notification.Id = reader.GetAttribute(ID);
                            notification.Date = System.DateTime.Parse(reader.GetAttribute(DATE));
                            notification.Description = reader.GetAttribute(DESCRIPTION);
                        }
                        else if (reader.Name.Equals(CARD))
                        {
                            notification.CardId = reader.GetAttribute(ID);
                            notification.CardUrl = reader.GetAttribute(URL);
                            notification.CardDescription = reader.GetAttribute(DESCRIPTION);
                        }
                    }
                }
                // Adds the last item, which no following notification element added.
                if (notifications != null && notification != null)
                    notifications.Add(notification);
                reader.Close();
                return notifications;
            }
        }

        public static void SaveXml(string path, List<Notification> notifications)
        {
            // Overwrites the file at path; a null or empty list still writes an empty
            // Notifications root, which LoadXml reads back as an empty list.
            XmlWriter writer = XmlWriter.Create(path);
            writer.WriteStartDocument();
            writer.WriteStartElement(NOTIFICATIONS);

            if (notifications!=null && notifications.Count>0)
            {
                for (int i = 0; i < notifications.Count; i++)
                {
                    writer.WriteStartElement(NOTIFICATION);
                    writer.WriteAttributeString(STATE, notifications[i].State.ToString());
                    writer.WriteAttributeString(TIME, notifications[i].Time.ToString());
                    // A null User is written as an empty attribute and loads back as an empty
                    // string, not null.
                    writer.WriteAttributeString(USER, notifications[i].User);
                    writer.WriteStartElement(NOTICE);
                    writer.WriteAttributeString(ID, notifications[i].Id);
                    writer.WriteAttributeString(DATE, notifications[i].Date.ToString());
                    writer.WriteAttributeString(DESCRIPTION, notifications[i].Description);
                    writer.WriteStartElement(CARD);
                    writer.WriteAttributeString(ID, notifications[i].CardId);
                    writer.WriteAttributeString(URL, notifications[i].CardUrl);
                    writer.WriteAttributeString(DESCRIPTION, notifications[i].CardDescription);
                    // Closes card, notice and notification in that order, matching the nesting
                    // opened above.
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
            }
            
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Flush();
            writer.Close();
        }
    }
}
