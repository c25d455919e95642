/*
 * Hands out a copied list of entries one at a time in array order, returning null once all have
 * been read.
 */
using System;
using System.Collections.Generic;

public class ItemCursor
{
    private int position = -1;
    private List<CacheEntry> entries = new List<CacheEntry>();

    private ItemCursor()
    {
    }

    public ItemCursor(CacheEntry[] items)
    {
        position = 0;
        entries.AddRange(items);
    }

    public CacheEntry Next()
    {
        if (position >= entries.Count)
            return null;

        return entries[position++];
    }

    public void Release()
    {
        entries.Clear();
        // Release must be the last call, since Next afterwards dereferences the null list.
        entries = null;
    }
}
