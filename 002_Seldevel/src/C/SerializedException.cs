using System;
using Newtonsoft.Json;
using Seldevel.ExceptionManagement;

namespace C
{
    /// <summary>
    /// An exception that came over the remoting boundary: the engine's exception bundle as JSON, shown under a message of
    /// its own (the service formats its exceptions so, Ui.ExceptionReporter.ConfigureRemoting).
    /// </summary>
    public class SerializedException : Exception
    {
        private readonly string json;
        private ExceptionBundle bundle;

        public SerializedException(string message, string json)
            : base(message)
        {
            this.json = json;
        }

        /// <summary>The first serialized exception of the exception's chain (itself or an inner one); null if none.</summary>
        public static SerializedException A(Exception exception)
        {
            for (Exception current = exception; current != null; current = current.InnerException)
            {
                if (current is SerializedException serialized)
                    return serialized;
            }
            return null;
        }

        /// <summary>The engine's exception bundle.</summary>
        public ExceptionBundle A()
        {
            return bundle ?? (bundle = JsonConvert.DeserializeObject<ExceptionBundle>(json));
        }

        /// <summary>Whether the engine's exception was a T.</summary>
        public bool a<T>() where T : Exception
        {
            return A().IsExceptionType<T>();
        }
    }
}
