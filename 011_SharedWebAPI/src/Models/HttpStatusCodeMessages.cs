namespace SharedWebAPI.Models
{
    /// <summary>
    /// The texts an API call answers with when it has nothing else to return.
    /// </summary>
    public static class HttpStatusCodeMessages
    {
        public const string noContent = "No Content";
    }
}
