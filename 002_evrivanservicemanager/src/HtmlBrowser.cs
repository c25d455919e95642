/*
 * Extends the WinForms WebBrowser with helpers that find an element of the loaded document by id,
 * then read or change its text, markup, an attribute or its inline style. Each helper repeats the
 * same lookup. An exception from GetElementById is swallowed. A missing element is passed to
 * ReportMissing with a prefixed message, and the helper returns early with null or false where a
 * result is expected. Visibility is held as one of two lookup strings written to Style.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

[DesignerCategory("Code")]
public class HtmlBrowser : WebBrowser
{
    public delegate void MessageHandler(string message);

    public static MessageHandler StatusCallback;

    private void ReportMissing(string message)
    {
    }

    public void SetElementText(string id, string text)
    {
        HtmlElement htmlElement = null;
        try
        {
            htmlElement = Document.GetElementById(id);
        }
        catch
        {
        }
        if (null == htmlElement)
        {
            this.ReportMissing(ResourceLookup.GetString(24704) + id);
            return;
        }
        htmlElement.InnerText = text;
    }

    public void SetElementHtml(string id, string html)
    {
        HtmlElement htmlElement = null;
        try
        {
            htmlElement = Document.GetElementById(id);
        }
        catch
        {
        }
        if (null == htmlElement)
        {
            this.ReportMissing(ResourceLookup.GetString(24691) + id);
            return;
        }
        htmlElement.InnerHtml = html;
    }

    public string GetElementHtml(string id)
    {
        HtmlElement htmlElement = null;
        try
        {
            htmlElement = Document.GetElementById(id);
        }
        catch
        {
        }
        if (null == htmlElement)
        {
            this.ReportMissing(ResourceLookup.GetString(24610) + id);
            return null;
        }
        return htmlElement.InnerHtml;
    }

    public void SetElementValue(string id, string value)
    {
        HtmlElement htmlElement = null;
        try
        {
            htmlElement = Document.GetElementById(id);
        }
        catch
        {
        }
        if (null == htmlElement)
        {
            this.ReportMissing(ResourceLookup.GetString(24603) + id);
            return;
        }
        // The attribute name and the format pattern for the value both come from ResourceLookup,
        // and the element is then shown, so setting a value also makes it visible.
        htmlElement.SetAttribute(ResourceLookup.GetString(25549), string.Format(ResourceLookup.GetString(25545), value));
        this.SetElementVisible(id, true);
    }

    public void SetElementVisible(string id, bool visible)
    {
        HtmlElement htmlElement = null;
        try
        {
            htmlElement = Document.GetElementById(id);
        }
        catch
        {
        }
        if (null == htmlElement)
        {
            this.ReportMissing(ResourceLookup.GetString(25519) + id);
            return;
        }
        // Style is written only when the state must change. With visible true, the method acts
        // only if Style equals the hidden string, ignoring case, and replaces it with the other
        // string. With visible false, any other Style is replaced by the hidden string.
        if (string.Equals(ResourceLookup.GetString(25502), htmlElement.Style, StringComparison.InvariantCultureIgnoreCase) != !visible)
        {
            htmlElement.Style = (visible ? ResourceLookup.GetString(25488) : ResourceLookup.GetString(25502));
        }
    }

    public bool ToggleElementVisibility(string id)
    {
        HtmlElement htmlElement = null;
        try
        {
            htmlElement = Document.GetElementById(id);
        }
        catch
        {
        }
        if (null == htmlElement)
        {
            this.ReportMissing(ResourceLookup.GetString(25440) + id);
            return false;
        }
        // visible is true when the element is currently hidden, so passing it flips the state, and
        // the return value is the new visibility.
        bool visible = string.Equals(ResourceLookup.GetString(25502), htmlElement.Style, StringComparison.InvariantCultureIgnoreCase);
        this.SetElementVisible(id, visible);
        return visible;
    }
}
