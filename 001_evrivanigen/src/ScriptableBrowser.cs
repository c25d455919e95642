using System;
using System.ComponentModel;
using System.Windows.Forms;

[DesignerCategory("Code")]
public class ScriptableBrowser : WebBrowser
{
	public static ScriptableBrowser.MessageCallback MessageHandler;

	private void ReportError(string message)
	{
	}

	public void SetInnerText(string elementId, string text)
	{
		HtmlElement htmlElement = null;
		try
		{
			htmlElement = base.Document.GetElementById(elementId);
		}
		catch
		{
		}
		if (htmlElement == null)
		{
			this.ReportError("!InnerText [No element found with the id of " + elementId);
		}
		else
		{
			htmlElement.InnerText = text;
		}
	}

	public void SetInnerHtml(string elementId, string html)
	{
		HtmlElement htmlElement = null;
		try
		{
			htmlElement = base.Document.GetElementById(elementId);
		}
		catch
		{
		}
		if (htmlElement == null)
		{
			this.ReportError("!InnerHTML [No element found with the id of " + elementId);
		}
		else
		{
			htmlElement.InnerHtml = html;
		}
	}

	public string GetInnerHtml(string elementId)
	{
		HtmlElement htmlElement = null;
		try
		{
			htmlElement = base.Document.GetElementById(elementId);
		}
		catch
		{
		}
		if (htmlElement == null)
		{
			this.ReportError("!? [No element found with the id of " + elementId);
		}
		return htmlElement?.InnerHtml;
	}

	public void SetInnerHtmlFromSelector(string elementId, string selector)
	{
		HtmlElement htmlElement = null;
		try
		{
			htmlElement = base.Document.GetElementById(elementId);
		}
		catch
		{
		}
		if (htmlElement == null)
		{
			this.ReportError("!QuerySelector [No element found with the id of " + elementId);
		}
		else
		{
			htmlElement.InnerHtml = base.Document.InvokeScript("eval", new object[] { $"document.querySelector(\"{selector}\").innerHTML" }) as string;
			this.SetVisible(elementId, true);
		}
	}

	public void SetVisible(string elementId, bool visible)
	{
		HtmlElement htmlElement = null;
		try
		{
			htmlElement = base.Document.GetElementById(elementId);
		}
		catch
		{
		}
		if (htmlElement == null)
		{
			this.ReportError("!ToggleElementVisibility [No element found with the id of " + elementId);
		}
		else
		{
			if (string.Equals("display:none", htmlElement.Style, StringComparison.InvariantCultureIgnoreCase) != !visible)
			{
				htmlElement.Style = (visible ? "display:block" : "display:none");
			}
		}
	}

	public bool ToggleVisible(string elementId)
	{
		HtmlElement htmlElement = null;
		try
		{
			htmlElement = base.Document.GetElementById(elementId);
		}
		catch
		{
		}
		bool result;
		if (htmlElement == null)
		{
			this.ReportError("!ToggleElementVisibility [No element found with the id of " + elementId);
			result = false;
		}
		else
		{
			bool flag2 = string.Equals("display:none", htmlElement.Style, StringComparison.InvariantCultureIgnoreCase);
			this.SetVisible(elementId, flag2);
			result = flag2;
		}
		return result;
	}

	public delegate void MessageCallback(string message);
}
