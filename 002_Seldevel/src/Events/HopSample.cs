/*
 * Pairs a hop count with a millisecond value and compares two such samples, treating two nulls as
 * equal and exactly one null as unequal.
 */
namespace Events;

public class HopSample {
	public int Hops { get; set; }
	public float Milliseconds { get; set; }
	public HopSample(int hops, float milliseconds) {
		Hops = hops;
		Milliseconds = milliseconds;
	}
	public static bool AreEqual(HopSample first, HopSample second, float tolerance) {
		if (first == null && second == null) {
			return true;
		}
		if (first == null || second == null) {
			return false;
		}
		// Hops must match exactly, while milliseconds go to Caching.FloatComparer with the
		// caller's tolerance.
		return first.Hops == second.Hops && Caching.FloatComparer.AreEqual(first.Milliseconds, second.Milliseconds, tolerance);
	}
}
