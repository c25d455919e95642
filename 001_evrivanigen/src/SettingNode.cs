using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Xml;

/// <summary>
/// A leaf holds a value in Text and a branch holds children. When Text is non-empty, Serialize
/// writes only the value and skips the children.
/// </summary>
public class SettingNode
{
    public delegate void ChangedHandler();

    public event ChangedHandler Changed;

    private void ValueChanged()
    {
        if (Changed != null)
            Changed();
    }

    private List<SettingNode> Innards = new List<SettingNode>();

    /// <summary>
    /// Current configuration value
    /// </summary>
    public string Value
    {
        get
        {
            return Text;
        }
        set
        {
            // Assigning Text directly does not raise Changed; only these setters do.
            Text = value;
            ValueChanged();
        }
    }

    /// <summary>
    /// Current configuration value, then this is parsed to int
    /// </summary>
    public int IntValue
    {
        get
        {
            // Throws if Text is null or not an integer.
            return int.Parse(Text);
        }
        set
        {
            Text = value.ToString();
            ValueChanged();
        }
    }

    /// <summary>
    /// Current configuration value, then this is parsed to long
    /// </summary>
    public long LongValue
    {
        get
        {
            return long.Parse(Text);
        }
        set
        {
            Text = value.ToString();
            ValueChanged();
        }
    }

    /// <summary>
    /// Current configuration value, then this is parsed to bool
    /// </summary>
    public bool BoolValue
    {
        get
        {
            return bool.Parse(Text);
        }
        set
        {
            // bool.ToString gives "True" or "False", which bool.Parse reads back.
            this.Text = value.ToString();
            this.ValueChanged();
        }
    }

    public string Key;
    public string Text;

    private SettingNode()
    {
    }

    public SettingNode(string name, string val)
    {
        Key = name;
        Text = val;
    }

    public SettingNode(string name, bool val)
    {
        Key = name;
        Text = val.ToString();
    }

    public SettingNode(string name, int val)
    {
        Key = name;
        Text = val.ToString();
    }

    /// <summary>
    /// Add a setting that is the child of the current one
    /// </summary>
    /// <param name="setting">Child setting</param>
    public void AddChild(SettingNode setting)
    {
        // A child with a null or empty key is silently dropped.
        if (string.IsNullOrEmpty(setting.Key))
            return;

        // A child with the same key is replaced and the new one goes to the end. The break is
        // required because removing an item during foreach breaks the enumerator.
        foreach (SettingNode s in Innards)
        {
            if (s.Key == setting.Key)
            {
                Innards.Remove(s);
                break;
            }
        }

        Innards.Add(setting);
    }

    /// <summary>
    /// Get a child setting by it's name
    /// </summary>
    /// <param name="name">Setting name</param>
    /// <returns>The wanted child setting</returns>
    public SettingNode FindChild(string name)
    {
        foreach (SettingNode s in Innards)
        {
            if (name == s.Key)
                return s;
        }

        return null;
    }

    /// <summary>
    /// Export the setting and its children as XML
    /// </summary>
    public string Serialize()
    {
        if (!string.IsNullOrEmpty(Text))
            return string.Format("<{0} Value=\"{1}\" />\r\n", Key, SecurityElement.Escape(Text));

        // A node with no value and no children returns null, which Append ignores, so the node is
        // left out.
        if (Innards.Count <= 0)
            return null;

        StringBuilder b = new StringBuilder();
        b.AppendFormat("<{0}>\r\n", Key);
        foreach (SettingNode s in Innards)
            b.Append(s.Serialize());
        b.AppendFormat("</{0}>\r\n", Key);
        return b.ToString();
    }

    #region FromXML
    /// <summary>
    /// Import child settings from XML
    /// </summary>
    /// <param name="node">Root node to build settings from</param>
    public void LoadFromXml(XmlNode node)
    {
        if (node == null)
            return;

        // Only the first attribute is read, as the value. Any child elements of that element are
        // ignored, matching Serialize's single Value attribute.
        if (node.Attributes != null && node.Attributes.Count > 0)
        {
            Text = node.Attributes[0].InnerText;
            return;
        }

        foreach (XmlNode child in node.ChildNodes)
        {
            // Starts with null Text so that Serialize writes the children.
            SettingNode s = 
                new SettingNode(child.Name, null);

            s.LoadFromXml(child);

            AddChild(s);
        }
    }
    #endregion
}
