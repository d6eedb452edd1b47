/*
 * Holds one named value of any type; both stay null until set.
 */
using System;

namespace ReminderCore
{
    public class EntityField
    {
        private String name;

        private Object value;

        public String Name
        {
            get { return name; }
            set { name = value; }
        }

        public Object Value
        {
            get { return value; }
            // The backing field is named value, so this. tells it apart from the setter's implicit
            // parameter.
            set { this.value = value; }
        }
    }
}
