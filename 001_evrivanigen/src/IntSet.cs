/*
 * Holds a list of integer ids without duplicates, belonging to one Grantee.
 */
using System;
using System.Collections.Generic;

public class IntSet
{
	public Grantee Owner;

	public List<int> Ids = new List<int>();

	public IntSet(Grantee owner)
	{
		Owner = owner;
	}

	public bool Contains(int id)
	{
		return Ids.Contains(id);
	}

	public void Add(int id)
	{
		// A linear scan keeps Ids free of duplicates.
		if (!Contains(id))
		{
			Ids.Add(id);
		}
	}
}
