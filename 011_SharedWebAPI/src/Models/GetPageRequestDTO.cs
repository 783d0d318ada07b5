namespace SharedWebAPI.Models
{
    /// <summary>
    /// A settings page the web interface asks for: its name, the request's parameters, the page's working state and
    /// the settings being edited, each as JSON.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class GetPageRequestDTO
    {
        public string ScreenName { get; set; }
        public string RequestParams { get; set; }
        public string WorkingState { get; set; }
        public string EditableSettings { get; set; }
    }
}
