/// <summary>
/// Maps ACL permission codes 0 to 3 to StringTable names and back. For any other code, ToName logs
/// a warning and returns a shared fallback string. FromName logs the unmatched name, null included,
/// and returns 4, which ToName in turn treats as unknown.
/// </summary>
public static class AclPermissionConverter {
    public static string ToName(int value) {
        switch (value) {
        case 0:
            return StringTable.Get(38394);
        case 1:
            return StringTable.Get(38387);
        case 2:
            return StringTable.Get(38287);
        case 3:
            return StringTable.Get(55108);
        default:
            Logger.Instance.Warning(StringTable.Get(55132));
            break;
        }
        return StringTable.Get(55043);
    }

    public static int FromName(string name) {
        if (name != null) {
            if (name == StringTable.Get(38394))
                return 0;
            if (name == StringTable.Get(38387))
                return 1;
            if (name == StringTable.Get(38287))
                return 2;
            if (name == StringTable.Get(55108))
                return 3;
        }
        Logger.Instance.Warning(StringTable.Get(55067) + name);
        return 4;
    }
}
