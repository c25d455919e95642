public class ReportTable
{
    private System.Collections.Generic.Dictionary<int, string> entries = new System.Collections.Generic.Dictionary<int, string>();

    public ReportTable(string name)
    {
        entries.Add(0, name);
        entries.Add(1, StringTable.Get(36973));
        entries.Add(2, StringTable.Get(36911));
        entries.Add(3, StringTable.Get(36878));
        entries.Add(4, StringTable.Get(36940));
        entries.Add(5, HashHelper.ComputeMd5Hex(System.DateTime.Now.ToString()));
        entries.Add(6, StringTable.Get(37312));
        entries.Add(7, StringTable.Get(37035));
        entries.Add(8, StringTable.Get(37345));
    }

    public string GetEntry(int key)
    {
        return entries[key];
    }

    public int FindKey(string value)
    {
        foreach (var key in entries.Keys)
        {
            if (value == entries[key])
            {
                return key;
            }
        }
        return 5;
    }
}
