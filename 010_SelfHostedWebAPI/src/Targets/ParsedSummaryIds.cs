namespace Targets
{
    /// <summary>
    /// A grid id of the web interface that names a summary ("SUM-" and its unique id in base32) or an agent or
    /// collector (its id as it is).
    /// </summary>
    public class ParsedSummaryIds
    {
        public ParsedSummaryIds(string id, IdKind kind)
        {
            Id = id;
            Kind = kind;
        }

        public string Id { get; }

        public IdKind Kind { get; }

        /// <summary>
        /// Reads a summary's id; false for any other id.
        /// </summary>
        public static bool TryParse(string webId, out ParsedSummaryIds parsed)
        {
            parsed = webId != null && webId.StartsWith(IDUtils.SummaryPrefix) ? new ParsedSummaryIds(IdCodec.FromBase32(webId.Substring(IDUtils.SummaryPrefix.Length)), IdKind.Summary) : null;
            return parsed != null;
        }

        /// <summary>
        /// A summary's id, else an agent's.
        /// </summary>
        public static ParsedSummaryIds Parse(string webId)
        {
            return TryParse(webId, out ParsedSummaryIds parsed) ? parsed : new ParsedSummaryIds(webId, IdKind.Sentinel);
        }

        public string Serialize()
        {
            return Kind == IdKind.Summary ? IDUtils.SummaryPrefix + IdCodec.ToBase32(Id) : Id;
        }

        public static implicit operator string(ParsedSummaryIds ids)
        {
            return ids?.Id;
        }
    }
}
