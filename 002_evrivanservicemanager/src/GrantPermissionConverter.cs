/// <summary>
/// Maps permission codes 0 to 4 to five looked-up names and back, using the same lookup for each
/// code in both methods so that each of those codes round-trips. Anything else logs a warning.
/// Parsing null or unknown text yields code 5, and naming any code outside 0 to 4, including 5,
/// returns a separate fallback string.
/// </summary>
public static class GrantPermissionConverter
{
    public static string ToGrantPermissionName(int permission)
    {
        switch (permission)
        {
            case 0:
                return ResourceLookup.GetString(9040);
            case 1:
                return ResourceLookup.GetString(9005);
            case 2:
                return ResourceLookup.GetString(8999);
            case 3:
                return ResourceLookup.GetString(9020);
            case 4:
                return ResourceLookup.GetString(9010);
            default:
                FileLogger.Instance.Warn(ResourceLookup.GetString(8967));
                break;
        }

        return ResourceLookup.GetString(11816);
    }

    public static int ParseGrantPermission(string permission)
    {
        if (permission != null)
        {
            if (permission == ResourceLookup.GetString(9040))
                return 0;
            if (permission == ResourceLookup.GetString(9005))
                return 1;
            if (permission == ResourceLookup.GetString(8999))
                return 2;
            if (permission == ResourceLookup.GetString(9020))
                return 3;
            if (permission == ResourceLookup.GetString(9010))
                return 4;
        }

        FileLogger.Instance.Warn(ResourceLookup.GetString(8946) + permission);
        return 5;
    }
}
