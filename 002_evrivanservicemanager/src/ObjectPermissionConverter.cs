/*
 * Converts object storage-class codes 0 to 3 to four looked-up names and back, using matching
 * lookups so those codes round-trip. Unknown or null text parses to 4 with a logged warning. Any
 * code outside 0 to 3, including 4, is logged and named with a fallback string.
 */
using System.Text;

public static class ObjectPermissionConverter
{
    public static string ToStorageClassName(int storageClass)
    {
        switch (storageClass)
        {
            case 0:
                return ResourceLookup.GetString(27681);
            case 1:
                return ResourceLookup.GetString(27702);
            case 2:
                return ResourceLookup.GetString(27658);
            case 3:
                return ResourceLookup.GetString(11881);
            default:
                FileLogger.Instance.Warn("Unhandled Access type");
                break;
        }

        return ResourceLookup.GetString(11816);
    }

    public static int ParseStorageClass(string storageClass)
    {
        if (storageClass != null)
        {
            if (storageClass == ResourceLookup.GetString(27681))
                return 0;
            if (storageClass == ResourceLookup.GetString(27702))
                return 1;
            if (storageClass == ResourceLookup.GetString(27658))
                return 2;
            if (storageClass == ResourceLookup.GetString(11881))
                return 3;
        }

        FileLogger.Instance.Warn("Unhandled Access type " + storageClass);
        return 4;
    }
}
