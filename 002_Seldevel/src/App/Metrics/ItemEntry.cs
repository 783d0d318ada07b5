/*
 * Plain data holder for a title, a subtitle and a PriorityLevel detail, each read and written
 * through paired get and set methods with no checks.
 */
namespace App.Metrics;

public class ItemEntry
{
	private string title;

	private string subtitle;

	private PriorityLevel detail;

	public string GetTitle()
	{
		return title;
	}

	public void SetTitle(string value)
	{
		title = value;
	}

	public string GetSubtitle()
	{
		return subtitle;
	}

	public void SetSubtitle(string value)
	{
		subtitle = value;
	}

	public PriorityLevel GetDetail()
	{
		return detail;
	}

	public void SetDetail(PriorityLevel value)
	{
		detail = value;
	}
}
