/*
 * Pairs an identifier and a URL with a loosely typed Hashtable of fields; all three stay null
 * until assigned and nothing checks them.
 */
using System;
using System.Collections;

namespace ReminderCore
{
    public class Entity
    {
        private String id;

        private String url;

        private Hashtable fields;

        public String Id
        {
            get { return id; }
            set { id = value; }
        }

        public String Url
        {
            get { return url; }
            set { url = value; }
        }

        public Hashtable Fields
        {
            get { return fields; }
            set { fields = value; }
        }
    }
}
