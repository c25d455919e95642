/*
 * Holds distinct integers for one Grantee owner in insertion order, and Add skips values already
 * present.
 */
using System;
using System.Collections.Generic;

public class IntegerSet
{
    public Grantee Owner = null;

    public List<int> Values = new List<int>();

    public IntegerSet(Grantee owner)
    {
        Owner = owner;
    }

    public bool Contains(int value)
    {
        return Values.Contains(value);
    }

    public void Add(int value)
    {
        // Contains scans the whole List, so each Add takes longer as the set grows.
        if (!Contains(value))
        {
            Values.Add(value);
        }
    }
}
