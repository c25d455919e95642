/// <summary>
/// Maps grant permission codes 0 to 4 to StringTable names and back, for use by Grant when it reads
/// and writes XML. For other codes, ToName warns and returns the same fallback string as the ACL
/// converter. FromName warns with the unmatched name, null included, and returns 5. For example,
/// text equal to the third name parses to 2 and writes back unchanged.
/// </summary>
public static class GrantPermissionConverter {
    public static string ToName(int value) {
        switch (value) {
        case 0:
            return StringTable.Get(55819);
        case 1:
            return StringTable.Get(55808);
        case 2:
            return StringTable.Get(55814);
        case 3:
            return StringTable.Get(55839);
        case 4:
            return StringTable.Get(55849);
        default:
            Logger.Instance.Warning(StringTable.Get(55846));
            break;
        }
        return StringTable.Get(55043);
    }

    public static int FromName(string name) {
        if (name != null) {
            if (name == StringTable.Get(55819))
                return 0;
            if (name == StringTable.Get(55808))
                return 1;
            if (name == StringTable.Get(55814))
                return 2;
            if (name == StringTable.Get(55839))
                return 3;
            if (name == StringTable.Get(55849))
                return 4;
        }
        Logger.Instance.Warning(StringTable.Get(56297) + name);
        return 5;
    }
}
