/*
 * Holds one feedback submission: the session it concerns, a RatingValue, free-text comments,
 * whether help was requested, and context as JSON text. All properties store values as given with
 * no checks, so the strings may be null and Rating starts at the enum's zero value until set.
 */
using Newtonsoft.Json;
using NJsonSchema.Converters;
using SharedWebAPI.Services;
using System.ComponentModel.DataAnnotations;

namespace SharedWebAPI.Models
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class FeedbackSubmissionDTO
    {
        private string sessionId;
        public string SessionId
        {
            get
            {
                return sessionId;
            }
            set
            {
                sessionId = value;
            }
        }

        private Seldevel.Model.RatingValue rating;
        public Seldevel.Model.RatingValue Rating
        {
            get
            {
                return rating;
            }
            set
            {
                rating = value;
            }
        }

        private string comments;
        public string Comments
        {
            get
            {
                return comments;
            }
            set
            {
                comments = value;
            }
        }

        private bool helpRequested;
        public bool HelpRequested
        {
            get
            {
                return helpRequested;
            }
            set
            {
                helpRequested = value;
            }
        }

        /// <summary>
        /// ContextJson is neither parsed nor validated here, so consumers must treat it as
        /// arbitrary text that may not be valid JSON.
        /// </summary>
        private string contextJson;
        public string ContextJson
        {
            get
            {
                return contextJson;
            }
            set
            {
                contextJson = value;
            }
        }
    }
}
