/*
 * Wraps an identifier string; ToString returns it unchanged, so the wrapper prints as the bare id,
 * or as null if null was passed.
 */
using System;

namespace ReminderCore
{
    public class UUID
    {
        private String id;

        public UUID(String id)
        {
            this.id = id;
        }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public override string ToString()
        {
            return id;
        }
    }
}
