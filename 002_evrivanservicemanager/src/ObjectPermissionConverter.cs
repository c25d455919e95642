using System.Text;

public static class ObjectPermissionConverter
{
    public static string ToObjectPermissionName(int access)
    {
        switch (access)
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

    public static int ParseObjectPermission(string access)
    {
        if (access != null)
        {
            if (access == ResourceLookup.GetString(27681))
                return 0;
            if (access == ResourceLookup.GetString(27702))
                return 1;
            if (access == ResourceLookup.GetString(27658))
                return 2;
            if (access == ResourceLookup.GetString(11881))
                return 3;
        }

        FileLogger.Instance.Warn("Unhandled Access type " + access);
        return 4;
    }
}
