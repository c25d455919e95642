using System;

public static class IpAddressChecker
{
	public static bool IsIpAddress(string host)
	{
		bool result;
		try
		{
			if (string.IsNullOrEmpty(host))
			{
				result = false;
			}
			else
			{
				switch (new Uri("http://" + host).HostNameType)
				{
				case UriHostNameType.IPv4:
					result = true;
					break;
				case UriHostNameType.IPv6:
					result = true;
					break;
				default:
					result = false;
					break;
				}
			}
		}
		catch
		{
			result = false;
		}
		return result;
	}
}
