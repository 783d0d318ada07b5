/*
 * Carries an ID and a Start/End time pair as plain settable properties on a concrete class.
 * Nothing checks that Start comes before End, and both stay DateTime.MinValue until they are set.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace SharedWebAPI.Models
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
	public class IRowUpdateRequest
    {
        public IRowUpdateRequest()
        {
        }

        private string id;
        public string ID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        private DateTime start;
        public DateTime Start
        {
            get
            {
                return start;
            }
            set
            {
                start = value;
            }
        }

        private DateTime end;
        public DateTime End
        {
            get
            {
                return end;
            }
            set
            {
                end = value;
            }
        }
    }
}
