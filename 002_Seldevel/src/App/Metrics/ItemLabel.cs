/*
 * Holds a primary and a secondary text, each with its own unchecked get and set method.
 */
namespace App.Metrics;

public class ItemLabel
{
	private string primaryText;

	private string secondaryText;

	public string GetPrimaryText()
	{
		return primaryText;
	}

	public void SetPrimaryText(string value)
	{
		primaryText = value;
	}

	public string GetSecondaryText()
	{
		return secondaryText;
	}

	public void SetSecondaryText(string value)
	{
		secondaryText = value;
	}
}
