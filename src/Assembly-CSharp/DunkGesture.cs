/*
 * A registered gesture, holding its id and arc segments; == and != compare ids only.
 */
using System.Collections.Generic;

public class DunkGesture
{
	public static bool operator ==(DunkGesture first, DunkGesture second)
	{
		return first.id == second.id;
	}

	public static bool operator !=(DunkGesture first, DunkGesture second)
	{
		return first.id != second.id;
	}

	public int id;

	public List<GestureSegment> segments;
}
