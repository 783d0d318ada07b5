/*
 * Holds a created and a modified timestamp in two private fields, read and replaced only through
 * paired get and set methods that store values as given, with no checks or conversion.
 */
using System;

namespace Archive
{
    public class FileTimes
    {
        private DateTime created;

        private DateTime modified;

        public DateTime GetCreated()
        {
            return this.created;
        }

        public void SetCreated(DateTime value)
        {
            this.created = value;
        }

        public DateTime GetModified()
        {
            return this.modified;
        }

        public void SetModified(DateTime value)
        {
            this.modified = value;
        }
    }
}
