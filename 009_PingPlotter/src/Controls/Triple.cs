namespace Controls
{
	public class Triple<T1, T2, T3>
	{
		public T1 First { get; }

		public T2 Second { get; }

		public T3 Third { get; }

		public Triple(T1 first, T2 second, T3 third)
		{
			First = first;
			Second = second;
			Third = third;
		}
	}
}
