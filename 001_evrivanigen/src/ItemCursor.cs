using System;
using System.Collections.Generic;

public class ItemCursor
{
    private int _i = -1;
    private List<CacheEntry> _l = new List<CacheEntry>();

    private ItemCursor()
    {
    }

    public ItemCursor(CacheEntry[] _dt)
    {
        _i = 0;
        _l.AddRange(_dt);
    }

    public CacheEntry Next()
    {
        if (_i >= _l.Count)
            return null;

        return _l[_i++];
    }

    public void Release()
    {
        _l.Clear();
        _l = null;
    }
}
