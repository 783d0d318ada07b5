namespace ErrorReporting
{
	/// <summary>
	/// The settings a trace view requests its statistics with: the host statistics its grid shows.
	/// </summary>
	public class CollectorSettings2
	{
		public StatDefinitionList StatDefs { get; set; }
	}
}
