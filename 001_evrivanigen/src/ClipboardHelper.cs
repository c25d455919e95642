using System.Windows.Forms;

public static class ClipboardHelper
{
	public static void CopyToClipboard(string value)
	{
		try
		{
			Clipboard.SetText(value);
		}
		catch
		{
			string text = Codes.GetClipboardOwner()?.ProcessName ?? "Another Application";
			MessageBox.Show($"Clipboard access is blocked by {text}");
		}
	}
}
