namespace Seldevel.Share
{
    /// <summary>
    /// A shared trace as a menu lists it: its target and the date it was shared, as shown.
    /// </summary>
    public class ShareEntry
    {
        public string Target { get; set; }

        public string DisplayDate { get; set; }
    }
}
