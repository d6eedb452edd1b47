/*
 * Holds one reminder notification with its card and user, plus a local state and time that the
 * service type does not carry. The constructors chain: the parameterless one sets state New and
 * the default time, the notificationType one copies the service fields on top, and the longer
 * overloads then replace state and time. NotificationsXml rebuilds instances through the
 * parameterless constructor and setters.
 */
using System;
using ReminderCore.thesis;

namespace ReminderCore.notification
{
    public class Notification
    {
        /// <summary>
        /// NotificationsXml writes these names as text and compares against them on load, so
        /// renaming a member makes existing files load that item as Old.
        /// </summary>
        public enum States { New, Postpane, Old };

        private DateTime date;

        private String id;

        private String description;

        private String cardId;

        private String cardDescription;

        private String cardUrl;

        private States state;

        private DateTime time;

        private String user;

        public Notification()
        {
            this.state = States.New;
            // new DateTime() is DateTime.MinValue, midnight of year 1, kept when no time is
            // supplied.
            this.time = new DateTime();
        }

        public Notification(notificationType notice):this()
        {
            id = notice.id;
            date = notice.date;
            description = notice.description;
            // Requires notice.card to be set; it is read without a null check.
            cardId = notice.card.id;
            cardDescription = notice.card.description;
            cardUrl = notice.card.url;
            if (notice.user!=null)
                user = (notice.user.name!=null?notice.user.name:"") + " [" + (notice.user.login != null ? notice.user.login : "") + "]";
        }

        public Notification(notificationType notification, States state):this(notification)
        {
            this.state = state;
        }

        public Notification(notificationType notification, States state, DateTime time) : this(notification,state)
        {
            this.time = time;
        }

        public notificationType Notice
        {
            // Copies the same fields as the notificationType constructor but leaves state and time
            // as they are; with a null user the earlier User value is kept.
            set
            {
                this.id = value.id;
                this.date = value.date;
                this.description = value.description;
                this.cardId = value.card.id;
                this.cardDescription = value.card.description;
                this.cardUrl = value.card.url;
                if (value.user != null)
                    this.user = (value.user.name != null ? value.user.name : "") + " [" + (value.user.login != null ? value.user.login : "") + "]";
            }
        }

        public States State
        {
            get { return state; }
            set { state = value; }
        }

        public String Id
        {
            get { return id; }
            set { id = value; }
        }

        public DateTime Date
        {
            get { return date; }
            set { date = value; }
        }

        public String Description
        {
            get { return description; }
            set { description = value; }
        }

        public String CardId
        {
            get { return cardId; }
            set { cardId = value; }
        }

        public String CardDescription
        {
            get { return cardDescription; }
            set { cardDescription = value; }
        }

        public String CardUrl
        {
            get { return cardUrl; }
            set { cardUrl = value; }
        }

        public DateTime Time
        {
            get { return time; }
            set { time = value; }
        }

        public string User
        {
            get
            {
                return user;
            }

            set
            {
                user = value;
            }
        }
    }
}
