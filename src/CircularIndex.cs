/*
 * Steps an integer through the inclusive range from start to end, wrapping back to start after
 * end.
 */
using UnityEngine;

public class CircularIndex
{
	private int start;
	private int end;
	private int current;

	public CircularIndex(int from, int to)
	{
		start = from;
		end = to;
		// One below start, so the first Next returns start. For example, (2,4) yields 2, 3, 4, 2.
		current = start - 1;
	}

	public int Next
	{
		get
		{
			current++;
			if (current > end)
			{
				current = start;
			}
			return current;
		}
	}

	public int Current
	{
		get
		{
			if (current < start)
			{
				current = start;
			}
			return current;
		}
	}

}
