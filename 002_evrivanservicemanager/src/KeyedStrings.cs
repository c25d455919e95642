using System;
using System.Collections.Generic;
using System.Windows.Forms;

public class KeyedStrings
{
    private Dictionary<int, string> _logLevels = new Dictionary<int, string>();
    public KeyedStrings(string OpeningLogMessage)
    {
        this._logLevels.Add(0, OpeningLogMessage);
        this._logLevels.Add(1, "");
        this._logLevels.Add(2,  "");
        this._logLevels.Add(7,  "");
        this._logLevels.Add(8,  "");
        this._logLevels.Add(4,  "");
        this._logLevels.Add(3, "");
        this._logLevels.Add(6,  "");
        this._logLevels.Add(5,  HashUtil.ComputeMd5Hex(DateTime.Now.ToString()));
    }

    /// <summary>
    /// Throws KeyNotFoundException for any key other than 0 to 8.
    /// </summary>
    public string GetValue(int LogLevel)
    {
        return this._logLevels[LogLevel];
    }
    /// <summary>
    /// Falls back to 5 when nothing matches; an empty tag matches several keys, so the result
    /// depends on dictionary enumeration order.
    /// </summary>
    public int FindKey(string tag)
    {
        foreach (var item in _logLevels.Keys)
        {
            if (tag == _logLevels[item])
            {
                return item;
            }
        }
        return 5;
    }
}
