/*
 * An inclusive minimum..maximum range compared through IComparable, with value equality so that
 * ranges with equal bounds match as one dictionary key.
 */
using System;

// An inclusive range of values, usable as a dictionary key.
public class Range<T> where T : IComparable<T>
{
	private readonly T minimum;
	private readonly T maximum;

	public Range(T minimum, T maximum)
	{
		this.minimum = minimum;
		this.maximum = maximum;
	}

	public bool ContainsValue(T value)
	{
		return minimum.CompareTo(value) <= 0 && value.CompareTo(maximum) <= 0;
	}

	public override bool Equals(object obj)
	{
		var other = obj as Range<T>;
		return other != null && minimum.CompareTo(other.minimum) == 0 && maximum.CompareTo(other.maximum) == 0;
	}

	public override int GetHashCode()
	{
		// Multiplying by 397 before the XOR makes swapped bounds, such as (1,5) and (5,1), usually
		// hash differently.
		return minimum.GetHashCode() * 397 ^ maximum.GetHashCode();
	}
}
