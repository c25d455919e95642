public class ExtensionInfo
{
    public string Name;

    public string Value;

    private static readonly System.Collections.Generic.List<string> knownNames;

    public static readonly string ContentMd5Header;

    public static readonly string Md5HexHeader;

    public static readonly string LogFileName;

    public static readonly System.Collections.Generic.List<string> ExcludedNames;

    public static System.Collections.Generic.Dictionary<string, string[]> headerValues;

    public bool IsKnown
    {
        get
        {
            return knownNames.Contains(Name);
        }
    }


    public ExtensionInfo(string name, string value)
    {
        Name = name;
        Value = value;
    }

    public static System.Collections.Generic.Dictionary<string, string[]> HeaderValues
    {
        get
        {
            if (headerValues == null)
            {
                headerValues = new System.Collections.Generic.Dictionary<string, string[]>();
                headerValues.Add(StringTable.Get(37938), new string[] { StringTable.Get(38367) });
                headerValues.Add(StringTable.Get(38358), new string[] { StringTable.Get(38394), StringTable.Get(38387), StringTable.Get(38287) });
                headerValues.Add(StringTable.Get(38290), new string[] { StringTable.Get(38304), StringTable.Get(38311), StringTable.Get(38335), StringTable.Get(38216), StringTable.Get(38209), StringTable.Get(38238), StringTable.Get(38254), StringTable.Get(38271), StringTable.Get(38155), StringTable.Get(38168) });
                headerValues.Add(StringTable.Get(38184), MimeTypes.AllMimeTypes);
                headerValues.Add(StringTable.Get(38181), new string[] { StringTable.Get(38601), StringTable.Get(38596) });
            }

            return headerValues;
        }
    }

    static ExtensionInfo()
    {
        knownNames = new System.Collections.Generic.List<string>(new string[] { StringTable.Get(38499), StringTable.Get(38526), StringTable.Get(38413), StringTable.Get(38489), StringTable.Get(38487), StringTable.Get(38510), StringTable.Get(38759), StringTable.Get(38780), StringTable.Get(38769), StringTable.Get(38680), StringTable.Get(38698), StringTable.Get(38712), StringTable.Get(38732), StringTable.Get(38736), StringTable.Get(38766), StringTable.Get(39071), StringTable.Get(39084), StringTable.Get(39075), StringTable.Get(38629), StringTable.Get(38537), StringTable.Get(38543), StringTable.Get(38830), StringTable.Get(38842), StringTable.Get(38833), StringTable.Get(38929), StringTable.Get(38932), StringTable.Get(38956), StringTable.Get(38577), StringTable.Get(38473), StringTable.Get(38468), StringTable.Get(38535), StringTable.Get(38555), StringTable.Get(38544), StringTable.Get(39138), StringTable.Get(39165), StringTable.Get(39054) });
        ContentMd5Header = StringTable.Get(38448);
        Md5HexHeader = StringTable.Get(39094);
        LogFileName = StringTable.Get(38886);
        ExcludedNames = new System.Collections.Generic.List<string>(new string[] { StringTable.Get(38808), StringTable.Get(39010), StringTable.Get(39025), StringTable.Get(38913), StringTable.Get(39002), StringTable.Get(39016), StringTable.Get(39020), StringTable.Get(38666), StringTable.Get(38290), StringTable.Get(38181), StringTable.Get(38430), StringTable.Get(38447), StringTable.Get(38448), StringTable.Get(38184), StringTable.Get(38815), StringTable.Get(38806), StringTable.Get(38561), StringTable.Get(38566), StringTable.Get(38358), StringTable.Get(38860), StringTable.Get(38854), StringTable.Get(38868), StringTable.Get(38705), StringTable.Get(39129), StringTable.Get(37938) });
        headerValues = null;
    }
}
