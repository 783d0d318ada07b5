namespace Events
{
	/// <summary>
	/// A row of a summary: one target, shown by the route host entry of its final hop.
	/// </summary>
	public class SummaryRow
	{
		public RouteHostEntry Entry { get; set; }
	}
}
