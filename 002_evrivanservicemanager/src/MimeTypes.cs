/*
 * Maps a file name to a content type by its lowercased extension, using a table that is built on
 * first use from pairs of resource string ids. The table and the list of distinct values are
 * lazily created static caches guarded by one lock object, so every instance and thread shares
 * them. GetMimeType and AllMimeTypes both go through the MimeMap property, which fills the table
 * once. Lookups that miss the table, and any exception during lookup, produce the string for
 * resource 18245 rather than an error.
 */
using System;
using System.Collections.Generic;

public class MimeTypes
{
    private const string DefaultMimeType = "application/octet-stream";
    /// <summary>
    /// Single lock object for both lazy caches, so the table is built only once even when threads
    /// race on first use.
    /// </summary>
    private static object syncRoot = new object();
    /// <summary>
    /// Built once by the MimeMap getter and never changed after that, so reads after the build need
    /// no further locking.
    /// </summary>
    private static Dictionary<string, string> mimeMap;
    /// <summary>
    /// Holds each distinct value of mimeMap once, in first-seen order, and is filled by
    /// AllMimeTypes on first use.
    /// </summary>
    private static List<string> mimeTypeList;

    /// <summary>
    /// The extension is normalised before lookup, and every failure path returns the same resource
    /// string as a miss, so callers always get a string back and never an exception.
    /// </summary>
    public static string GetMimeType(string fileName)
    {
        string result;
        try
        {
            string ext = PathUtil.GetFileExtension(fileName);
            if (!string.IsNullOrEmpty(ext))
                ext = ext.ToLower().Trim('.');
            // A null extension skips the normalisation above, and then ContainsKey throws
            // ArgumentNullException, which the catch below turns into a warning and the fallback
            // string; an empty extension simply misses unless the table has an empty key.
            result = MimeMap.ContainsKey(ext) ? MimeMap[ext] : ResourceLookup.GetString(18245);
        }
        catch (Exception ex)
        {
            // The failure is only logged as a warning, so one bad name does not stop the caller.
            FileLogger.Instance.Warn(ResourceLookup.GetString(18218) + ex.Message);
            result = ResourceLookup.GetString(18245);
        }
        return result;
    }

    /// <summary>
    /// Both strings come from the resource table by id; Dictionary.Add throws on a key string that
    /// is already present, so every key id must resolve to a distinct string.
    /// </summary>
    private static void AddPair(int keyId, int valueId)
    {
        mimeMap.Add(ResourceLookup.GetString(keyId), ResourceLookup.GetString(valueId));
    }

    private static Dictionary<string, string> MimeMap
    {
        // The whole build runs inside the lock, so a second thread waits and then sees the
        // finished table instead of a partly filled one.
        get
        {
            lock (syncRoot)
            {
                // The null check sits inside the lock, which is what keeps two threads from both
                // building the table.
                if (mimeMap == null)
                {
                    // The field is assigned before the pairs are added, so the later AddPair calls
                    // write into this same dictionary.
                    mimeMap = new Dictionary<string, string>();

                    // Each call adds one extension-to-type pair; many key ids share one value id
                    // (18207, 23954, 17949 and 22825 recur often), which AllMimeTypes later
                    // collapses to one entry each.
                    AddPair(22521, 22517);
                    AddPair(22473, 22469);
                    AddPair(22488, 22517);
                    AddPair(22485, 22469);
                    AddPair(22446, 22445);
                    AddPair(22463, 22459);
                    AddPair(22407, 22403);
                    AddPair(22381, 22389);
                    AddPair(22309, 23360);
                    AddPair(22335, 22459);
                    AddPair(22331, 22459);
                    AddPair(22324, 23381);

                    AddPair(18227, 18191);
                    AddPair(18149, 18191);
                    AddPair(18152, 18191);
                    AddPair(18174, 18162);
                    AddPair(18101, 18207);
                    AddPair(18159, 18207);
                    AddPair(18062, 18131);
                    AddPair(18178, 18207);
                    AddPair(18055, 18207);
                    AddPair(18058, 18207);
                    AddPair(18135, 18131);
                    AddPair(18082, 18081);

                    AddPair(10506, 10502);
                    AddPair(10524, 10520);
                    AddPair(10478, 10472);
                    AddPair(10445, 10435);
                    AddPair(10400, 10426);
                    AddPair(10399, 10388);
                    AddPair(10310, 10305);
                    AddPair(10275, 10303);
                    AddPair(10241, 23954);
                    AddPair(10268, 10264);
                    AddPair(11263, 18207);
                    AddPair(11254, 11214);

                    AddPair(11289, 11285);
                    AddPair(12286, 10264);
                    AddPair(12282, 23954);
                    AddPair(12281, 23954);
                    AddPair(12272, 12236);
                    AddPair(12229, 17949);
                    AddPair(12225, 18207);
                    AddPair(12244, 10264);
                    AddPair(12240, 10520);
                    AddPair(12204, 23352);
                    AddPair(12200, 22552);
                    AddPair(12196, 12193);

                    AddPair(22603, 22596);
                    AddPair(22556, 22552);
                    AddPair(23527, 23520);
                    AddPair(23505, 23466);
                    AddPair(23394, 23422);
                    AddPair(23370, 23360);
                    AddPair(23385, 23381);
                    AddPair(23356, 23352);
                    AddPair(23297, 23325);
                    AddPair(23273, 23269);
                    AddPair(23246, 23242);
                    AddPair(23262, 23258);

                    AddPair(23881, 23875);
                    AddPair(23891, 23855);
                    AddPair(23856, 23820);
                    AddPair(23829, 23825);
                    AddPair(23777, 23805);
                    AddPair(23754, 23750);
                    AddPair(23772, 23750);
                    AddPair(23769, 18207);
                    AddPair(23765, 18207);
                    // This value id is the same one GetMimeType returns on a miss, so these keys
                    // give the same result as an unknown extension.
                    AddPair(23761, 18245);
                    AddPair(23725, 18207);
                    AddPair(23721, 18207);

                    // Here too several keys use the fallback id 18245, which makes them look like
                    // unmapped extensions to callers.
                    AddPair(10868, 18245);
                    AddPair(10864, 18245);
                    AddPair(10828, 18207);
                    AddPair(10824, 18245);
                    AddPair(10820, 18245);
                    AddPair(10816, 18245);
                    AddPair(10844, 18207);
                    AddPair(10840, 18207);
                    AddPair(10836, 18245);
                    AddPair(10832, 10796);
                    AddPair(10785, 10813);
                    AddPair(10767, 10763);

                    AddPair(20625, 20589);
                    AddPair(20594, 20559);
                    AddPair(20565, 20561);
                    AddPair(20515, 23954);
                    AddPair(20543, 20539);
                    AddPair(20480, 20509);
                    AddPair(21475, 21500);
                    AddPair(21442, 21471);
                    AddPair(21413, 21438);
                    AddPair(21380, 22971);
                    AddPair(21377, 21402);
                    AddPair(21375, 22971);

                    AddPair(22974, 22971);
                    AddPair(22926, 22971);
                    AddPair(22922, 22921);
                    AddPair(22928, 22890);
                    AddPair(22902, 22861);
                    AddPair(22829, 22825);
                    AddPair(22844, 22840);
                    AddPair(22784, 22840);
                    AddPair(22813, 22825);
                    AddPair(22809, 22805);
                    AddPair(22759, 22752);
                    AddPair(22768, 22732);

                    AddPair(24568, 24564);
                    AddPair(24503, 24499);
                    AddPair(24389, 24385);
                    AddPair(24522, 24518);
                    AddPair(24457, 24448);
                    AddPair(24429, 24425);
                    AddPair(24433, 18207);
                    AddPair(24538, 24534);
                    AddPair(24405, 24534);
                    AddPair(24485, 24481);
                    AddPair(24392, 24481);
                    AddPair(24489, 22825);

                    AddPair(22722, 22750);
                    AddPair(22702, 22698);
                    AddPair(22689, 22825);
                    AddPair(22714, 22698);
                    AddPair(22710, 22706);
                    AddPair(22664, 22706);
                    AddPair(22661, 22825);
                    AddPair(22657, 22825);
                    AddPair(22685, 22825);
                    AddPair(22678, 22674);
                    AddPair(22642, 22825);
                    AddPair(22606, 22825);

                    AddPair(22323, 22840);
                    AddPair(22287, 22283);
                    AddPair(22301, 22297);
                    AddPair(22221, 22217);
                    AddPair(22200, 22196);
                    AddPair(22116, 22112);
                    AddPair(22099, 22063);
                    AddPair(22023, 22019);
                    AddPair(10700, 10696);
                    AddPair(10684, 10680);
                    AddPair(10592, 10620);
                    AddPair(10541, 10537);

                    AddPair(21371, 21367);
                    AddPair(21336, 21332);
                    AddPair(21260, 21256);
                    AddPair(21271, 21267);
                    AddPair(21244, 24164);
                    AddPair(21240, 21236);
                    AddPair(21215, 21236);
                    AddPair(21211, 21207);
                    AddPair(21175, 21171);
                    AddPair(21143, 21137);
                    AddPair(21115, 21111);
                    AddPair(21063, 21086);

                    AddPair(11228, 11224);
                    AddPair(11198, 21267);
                    AddPair(11194, 11190);
                    AddPair(11165, 11161);
                    AddPair(11117, 11113);
                    AddPair(11135, 23136);
                    AddPair(11131, 11124);
                    AddPair(11071, 11064);
                    AddPair(10994, 23136);
                    AddPair(10958, 10955);
                    AddPair(10935, 23136);
                    AddPair(10931, 10892);

                    AddPair(23248, 23213);
                    AddPair(23140, 23136);
                    AddPair(23106, 23135);
                    AddPair(23042, 23071);
                    AddPair(24021, 24017);
                    AddPair(23992, 23381);
                    AddPair(23991, 23984);
                    AddPair(23963, 23136);
                    AddPair(23959, 23954);
                    AddPair(23913, 23954);
                    AddPair(23909, 23905);
                    AddPair(23882, 23954);

                    AddPair(10768, 23954);
                    AddPair(11756, 23954);
                    AddPair(11752, 18207);
                    AddPair(11749, 18207);
                    AddPair(11774, 24481);
                    AddPair(11770, 11766);
                    AddPair(11730, 11694);
                    AddPair(11680, 22552);
                    AddPair(11708, 21894);
                    AddPair(11704, 18207);
                    AddPair(11697, 23750);
                    AddPair(11659, 11655);

                    AddPair(24367, 18207);
                    AddPair(24359, 18207);
                    AddPair(24352, 24381);
                    AddPair(24297, 24290);
                    AddPair(24225, 17949);
                    AddPair(24253, 23954);
                    AddPair(24249, 24207);
                    AddPair(24212, 18081);
                    AddPair(24208, 18207);
                    AddPair(24168, 24164);
                    AddPair(24133, 23360);
                    AddPair(24108, 24104);

                    AddPair(11665, 11629);
                    AddPair(11591, 11587);
                    AddPair(11581, 11577);
                    AddPair(11548, 11544);
                    AddPair(11504, 11468);
                    AddPair(11486, 11482);
                    AddPair(11455, 11451);
                    AddPair(11420, 11416);
                    AddPair(11378, 11342);
                    AddPair(11345, 11309);
                    AddPair(11297, 11322);
                    AddPair(11293, 24066);

                    AddPair(24073, 24066);
                    AddPair(24089, 24081);
                    AddPair(20982, 22840);
                    AddPair(20981, 22840);
                    AddPair(20977, 23954);
                    AddPair(20941, 23954);
                    AddPair(20934, 23954);
                    AddPair(20933, 20958);
                    AddPair(20896, 20917);
                    AddPair(20847, 23954);
                    AddPair(20838, 20834);
                    AddPair(20855, 20851);

                    AddPair(20820, 23954);
                    AddPair(20816, 23954);
                    AddPair(20779, 20775);
                    AddPair(20744, 20741);
                    AddPair(20711, 20707);
                    AddPair(20703, 18207);
                    AddPair(20693, 20689);
                    AddPair(20668, 18207);
                    AddPair(20661, 18207);
                    AddPair(20617, 23954);
                    AddPair(20608, 23954);
                    AddPair(20634, 23360);

                    AddPair(23717, 23954);
                    AddPair(23740, 23360);
                    AddPair(23731, 23692);
                    AddPair(23702, 23698);
                    AddPair(23675, 23671);
                    AddPair(23629, 23671);
                    AddPair(23622, 23618);
                    AddPair(23637, 22552);
                    AddPair(23633, 23597);
                    AddPair(23608, 23600);
                    AddPair(23576, 22552);
                    AddPair(23572, 23568);

                    AddPair(21027, 21054);
                    AddPair(21040, 21004);
                    AddPair(21023, 21019);
                    AddPair(21988, 21984);
                    AddPair(22003, 21967);
                    AddPair(21982, 21978);
                    AddPair(21927, 21923);
                    AddPair(21898, 21894);
                    AddPair(21913, 18207);
                    AddPair(21906, 21870);
                    AddPair(21878, 21874);
                    AddPair(21829, 21854);

                    AddPair(18048, 18077);
                    AddPair(18023, 18019);
                    AddPair(17989, 18207);
                    AddPair(17985, 18010);
                    AddPair(17953, 17981);
                    AddPair(17927, 17981);
                    AddPair(17921, 17949);
                    AddPair(23010, 23039);
                    AddPair(22958, 17949);
                    AddPair(22954, 17949);
                    AddPair(22950, 17949);
                    AddPair(22946, 17949);

                    AddPair(21803, 17949);
                    AddPair(21799, 21792);
                    AddPair(21738, 21735);
                    AddPair(21718, 21715);
                    AddPair(21649, 17949);
                    AddPair(21613, 21606);
                    AddPair(21588, 21585);
                    AddPair(22506, 17949);
                    // Adding a pair further down works the same way: any id may serve as a value
                    // for several keys, but a key string can appear only once in the whole list.
                    AddPair(31757, 23360);
                    AddPair(22502, 23360);
                    AddPair(22497, 18207);
                    AddPair(22525, 18207);

                    AddPair(12142, 23360);
                    AddPair(12138, 18207);
                    AddPair(12135, 18207);
                }
            }
            // Returned outside the lock; this is sound because no code writes to the dictionary
            // once the build has finished.
            return mimeMap;
        }
    }

    /// <summary>
    /// Gives the distinct content types from the table, so a value such as the one for id 23954,
    /// shared by many extensions, appears only once.
    /// </summary>
    public static string[] AllMimeTypes
    {
        get
        {
            // The MimeMap getter below takes the same lock again; C# lock is reentrant on the same
            // thread, so this nesting does not deadlock.
            lock (syncRoot)
            {
                if (mimeTypeList == null)
                {
                    mimeTypeList = new List<string>();
                    // Order follows the dictionary's key enumeration, so the first key that uses a
                    // value decides where that value sits in the list.
                    foreach (string key in MimeMap.Keys)
                    {
                        // List.Contains is a linear scan, so the build costs roughly keys times
                        // distinct values, paid only once because the list is cached.
                        if (!mimeTypeList.Contains(MimeMap[key]))
                            mimeTypeList.Add(MimeMap[key]);
                    }
                }
                // ToArray hands out a new array each time, so callers cannot change the cached
                // list.
                return mimeTypeList.ToArray();
            }
        }
    }
}
