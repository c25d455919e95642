/*
 * Copies text to the clipboard. If that throws, it shows a message naming the process that owns
 * the clipboard, or looked-up fallback text when no process is returned.
 */
using System.Diagnostics;
using System.Windows.Forms;

public static class ClipboardHelper
{
    public static void CopyToClipboard(string text)
    {
        try
        {
            Clipboard.SetText(text);
        }
        catch
        {
            Process process = NativeFileApi.GetClipboardOwner();
            string arg = (process != null) ? process.ProcessName : ResourceLookup.GetString(24805);
            MessageBox.Show(ResourceLookup.GetString(24821) + arg);
        }
    }
}
