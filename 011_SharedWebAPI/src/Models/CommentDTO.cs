/*
 * Describes one comment: an id, a timestamp, its text, a type label, the SessionWebId it belongs
 * to, and extra attributes kept as JSON text. All members are plain properties with no validation,
 * so any string may be null, and When stays DateTime.MinValue until it is set.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace SharedWebAPI.Models
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class CommentDTO
    {
        private string id;
        public string Id
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        private DateTime when;
        public DateTime When
        {
            get
            {
                return this.when;
            }
            set
            {
                this.when = value;
            }
        }

        private string text;
        public string Text
        {
            get
            {
                return this.text;
            }
            set
            {
                this.text = value;
            }
        }

        private string type;
        public string Type
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }

        private string sessionWebId;
        public string SessionWebId
        {
            get
            {
                return this.sessionWebId;
            }
            set
            {
                this.sessionWebId = value;
            }
        }

        /// <summary>
        /// Held as an unparsed string. This class neither reads nor checks the JSON, so code that
        /// uses it has to parse and validate it.
        /// </summary>
        private string extraAttributesJson;
        public string ExtraAttributesJson
        {
            get
            {
                return this.extraAttributesJson;
            }
            set
            {
                this.extraAttributesJson = value;
            }
        }
    }
}
