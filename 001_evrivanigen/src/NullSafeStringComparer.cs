using System;
using System.Collections.Generic;

public class NullSafeStringComparer : IComparer<string>
{
	public int Compare(string x, string y)
	{
		if (string.IsNullOrEmpty(x))
		{
			if (string.IsNullOrEmpty(y))
			{
				return 0;
			}
			return -1;
		}
		else
		{
			if (string.IsNullOrEmpty(y))
			{
				return 1;
			}
			if (x == y)
			{
				return 0;
			}
			int length = Math.Max(x.Length, y.Length);
			int i = 0;
			while (i < length)
			{
				if (i >= x.Length)
				{
					return -1;
				}
				if (i >= y.Length)
				{
					return 1;
				}
				if (x[i] > y[i])
				{
					return 1;
				}
				if (y[i] > x[i])
				{
					return -1;
				}
				i++;
			}
			return 0;
		}
	}
}
