using System;
using System.Xml;

/// <summary>
/// Represents a parsed time-to-live value.
/// </summary>
public class CachePolicy
{
    private bool myEnabled;
    private int myTimeToLiveSeconds;

    /// <summary>
    /// The setting for indicating whether time-to-live should be observed.
    /// </summary>
    public bool Enabled
    {
        get { return myEnabled; }
    }

    /// <summary>
    /// Maximum permissible gap in seconds between the current time and a supplied time.
    /// </summary>
    public int MaxAgeSeconds
    {
        get { return myTimeToLiveSeconds; }
    }

    /// <summary>
    /// Creates a new instance given an enabled boolean and timeToLiveSeconds in seconds.
    /// </summary>
    /// <param name="enabled">Specifies whether time to live is in use.</param>
    /// <param name="timeToLiveSeconds">The maximum amount of time allowed based on setting of enabled parameter.</param>
    public CachePolicy(bool enabled, int timeToLiveSeconds)
    {
        this.myEnabled = enabled;
        this.myTimeToLiveSeconds = timeToLiveSeconds;
    }

    /// <summary>
    /// Determines whether a specified DateTime is within the time-to-live maximum setting.
    /// </summary>
    /// <param name="dateTime">Supplied time to check.</param>
    /// <returns>True if disabled or if the difference between now and the supplied dateTime is not more than MaxAgeSeconds; otherwise, false.</returns>
    public bool IsFresh(DateTime dateTime)
    {
        if (myEnabled == false)
        {
            return true;
        }

        TimeSpan timeSpan = DateTime.Now - dateTime;

        return (timeSpan.TotalSeconds <= myTimeToLiveSeconds);
    }

    public static CachePolicy FromXmlNode(XmlNode node)
    {
        XmlElement timeToLiveElement = node[StringTable.Get(57239)];

        if (timeToLiveElement != null)
        {
            bool enabled = bool.Parse(timeToLiveElement[StringTable.Get(57248)].InnerText);
            int timeToLiveSeconds = int.Parse(timeToLiveElement[StringTable.Get(57272)].InnerText);

            return new CachePolicy(enabled, timeToLiveSeconds);
        }

        return new CachePolicy(true, 60);
    }

    public string ToXml()
    {
        return string.Format("<{0}><{1}>{2}</{1}><{3}>{4}</{3}></{0}>", StringTable.Get(57239), StringTable.Get(57248), myEnabled, StringTable.Get(57272), myTimeToLiveSeconds);
    }
}
