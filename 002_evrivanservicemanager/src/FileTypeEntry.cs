using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Linq;

public class FileTypeEntry
{
    public string Name;
    public string Value;
    private static readonly List<string> knownNames;
    public static readonly string ContentMd5Header;
    public static readonly string Md5HexHeader;
    public static readonly string FallbackTag;
    public static readonly List<string> ExcludedNames;
    public static Dictionary<string, string[]> aliases;

    public bool IsKnown
    {
        get
        {
            return knownNames.Contains(Name);
        }
    }

    public FileTypeEntry(string name, string value)
    {
        Name = name;
        Value = value;
    }

    static public Dictionary<string, string[]> Aliases
    {
        get
        {
            if (aliases != null)
            {
                return aliases;
            }
            aliases = new Dictionary<string, string[]>();
            aliases.Add(ResourceLookup.GetString(27931), new string[10]
            {
                ResourceLookup.GetString(27885),
                ResourceLookup.GetString(27876),
                ResourceLookup.GetString(27900),
                ResourceLookup.GetString(27893),
                ResourceLookup.GetString(27850),
                ResourceLookup.GetString(27871),
                ResourceLookup.GetString(27823),
                ResourceLookup.GetString(27836),
                ResourceLookup.GetString(27824),
                ResourceLookup.GetString(27781)
            });
            aliases.Add(ResourceLookup.GetString(27797), new string[2]
            {
                ResourceLookup.GetString(27745),
                ResourceLookup.GetString(27764)
            });
            aliases.Add(ResourceLookup.GetString(27673), MimeTypes.AllMimeTypes);
            aliases.Add(ResourceLookup.GetString(27733), new string[3]
            {
                ResourceLookup.GetString(27681),
                ResourceLookup.GetString(27702),
                ResourceLookup.GetString(27658)
            });
            aliases.Add(ResourceLookup.GetString(28650), new string[1]
            {
                ResourceLookup.GetString(28623)
            });

            return aliases;
        }
    }

    static FileTypeEntry()
    {
        knownNames = new List<string>(new string[36]
        {
            ResourceLookup.GetString(24872),
            ResourceLookup.GetString(24895),
            ResourceLookup.GetString(24846),
            ResourceLookup.GetString(28590),
            ResourceLookup.GetString(28576),
            ResourceLookup.GetString(28603),
            ResourceLookup.GetString(25030),
            ResourceLookup.GetString(25027),
            ResourceLookup.GetString(25052),
            ResourceLookup.GetString(28261),
            ResourceLookup.GetString(28275),
            ResourceLookup.GetString(28229),
            ResourceLookup.GetString(28540),
            ResourceLookup.GetString(28488),
            ResourceLookup.GetString(28506),
            ResourceLookup.GetString(25045),
            ResourceLookup.GetString(24998),
            ResourceLookup.GetString(24993),
            ResourceLookup.GetString(24972),
            ResourceLookup.GetString(24984),
            ResourceLookup.GetString(24978),
            ResourceLookup.GetString(28376),
            ResourceLookup.GetString(28332),
            ResourceLookup.GetString(28327),
            ResourceLookup.GetString(28288),
            ResourceLookup.GetString(28319),
            ResourceLookup.GetString(28311),
            ResourceLookup.GetString(28614),
            ResourceLookup.GetString(28638),
            ResourceLookup.GetString(28629),
            ResourceLookup.GetString(28346),
            ResourceLookup.GetString(28342),
            ResourceLookup.GetString(28339),
            ResourceLookup.GetString(28173),
            ResourceLookup.GetString(28160),
            ResourceLookup.GetString(28177)
        });
        ContentMd5Header = ResourceLookup.GetString(24904);
        Md5HexHeader = ResourceLookup.GetString(24924);
        FallbackTag = ResourceLookup.GetString(28451);
        ExcludedNames = new List<string>(new string[25]
        {
            ResourceLookup.GetString(28417),
            ResourceLookup.GetString(28250),
            ResourceLookup.GetString(28205),
            ResourceLookup.GetString(28221),
            ResourceLookup.GetString(25086),
            ResourceLookup.GetString(25072),
            ResourceLookup.GetString(25036),
            ResourceLookup.GetString(28522),
            ResourceLookup.GetString(27931),
            ResourceLookup.GetString(27797),
            ResourceLookup.GetString(24938),
            ResourceLookup.GetString(24955),
            ResourceLookup.GetString(24904),
            ResourceLookup.GetString(27673),
            ResourceLookup.GetString(28440),
            ResourceLookup.GetString(28435),
            ResourceLookup.GetString(28499),
            ResourceLookup.GetString(28460),
            ResourceLookup.GetString(27733),
            ResourceLookup.GetString(28596),
            ResourceLookup.GetString(28554),
            ResourceLookup.GetString(28572),
            ResourceLookup.GetString(28395),
            ResourceLookup.GetString(28403),
            ResourceLookup.GetString(28650)
        });
        aliases = null;
    }
}
