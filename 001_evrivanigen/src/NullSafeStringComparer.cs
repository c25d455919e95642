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
			int num = Math.Max(x.Length, y.Length);
			int num2 = 0;
			while (num2 < num)
			{
				if (num2 >= x.Length)
				{
					return -1;
				}
				if (num2 >= y.Length)
				{
					return 1;
				}
				if (x[num2] > y[num2])
				{
					return 1;
				}
				if (y[num2] > x[num2])
				{
					return -1;
				}
				num2++;
			}
			return 0;
		}
	}
}
