public class ExtensionInfo
{
    public string FileName;

    public string FilePath;

    private static readonly System.Collections.Generic.List<string> knownExtensions;

    public static readonly string ProductDirectory;

    public static readonly string ErrorLogName;

    public static readonly string LogFileName;

    public static readonly System.Collections.Generic.List<string> ExcludedNames;

    public static System.Collections.Generic.Dictionary<string, string[]> extensionMap;

    public bool IsKnown
    {
        get
        {
            return knownExtensions.Contains(FileName);
        }
    }


    public ExtensionInfo(string fileName, string filePath)
    {
        FileName = fileName;
        FilePath = filePath;
    }

    public static System.Collections.Generic.Dictionary<string, string[]> FileTypeMap
    {
        get
        {
            if (extensionMap == null)
            {
                extensionMap = new System.Collections.Generic.Dictionary<string, string[]>();
                extensionMap.Add(StringTable.a(37938), new string[] { StringTable.a(38367) });
                extensionMap.Add(StringTable.a(38358), new string[] { StringTable.a(38394), StringTable.a(38387), StringTable.a(38287) });
                extensionMap.Add(StringTable.a(38290), new string[] { StringTable.a(38304), StringTable.a(38311), StringTable.a(38335), StringTable.a(38216), StringTable.a(38209), StringTable.a(38238), StringTable.a(38254), StringTable.a(38271), StringTable.a(38155), StringTable.a(38168) });
                extensionMap.Add(StringTable.a(38184), cp.b);
                extensionMap.Add(StringTable.a(38181), new string[] { StringTable.a(38601), StringTable.a(38596) });
            }

            return extensionMap;
        }
    }

    static ExtensionInfo()
    {
        knownExtensions = new System.Collections.Generic.List<string>(new string[] { StringTable.a(38499), StringTable.a(38526), StringTable.a(38413), StringTable.a(38489), StringTable.a(38487), StringTable.a(38510), StringTable.a(38759), StringTable.a(38780), StringTable.a(38769), StringTable.a(38680), StringTable.a(38698), StringTable.a(38712), StringTable.a(38732), StringTable.a(38736), StringTable.a(38766), StringTable.a(39071), StringTable.a(39084), StringTable.a(39075), StringTable.a(38629), StringTable.a(38537), StringTable.a(38543), StringTable.a(38830), StringTable.a(38842), StringTable.a(38833), StringTable.a(38929), StringTable.a(38932), StringTable.a(38956), StringTable.a(38577), StringTable.a(38473), StringTable.a(38468), StringTable.a(38535), StringTable.a(38555), StringTable.a(38544), StringTable.a(39138), StringTable.a(39165), StringTable.a(39054) });
        ProductDirectory = StringTable.a(38448);
        ErrorLogName = StringTable.a(39094);
        LogFileName = StringTable.a(38886);
        ExcludedNames = new System.Collections.Generic.List<string>(new string[] { StringTable.a(38808), StringTable.a(39010), StringTable.a(39025), StringTable.a(38913), StringTable.a(39002), StringTable.a(39016), StringTable.a(39020), StringTable.a(38666), StringTable.a(38290), StringTable.a(38181), StringTable.a(38430), StringTable.a(38447), StringTable.a(38448), StringTable.a(38184), StringTable.a(38815), StringTable.a(38806), StringTable.a(38561), StringTable.a(38566), StringTable.a(38358), StringTable.a(38860), StringTable.a(38854), StringTable.a(38868), StringTable.a(38705), StringTable.a(39129), StringTable.a(37938) });
        extensionMap = null;
    }
}
