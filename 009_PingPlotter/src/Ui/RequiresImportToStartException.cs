using System;

namespace Ui
{
	/// <summary>A collector's data must be imported in full (RunImportAsync) before the change asked of it can be made.</summary>
	public class RequiresImportToStartException : Exception
	{
	}
}
