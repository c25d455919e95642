using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;

public static class ElevationHelper
{
	public static bool IsAdministrator
	{
		get
		{
			using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
			{
				return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
			}
		}
	}

	public static bool RelaunchWithArguments(string[] arguments)
	{
		StringBuilder stringBuilder = new StringBuilder();
		string[] array = arguments;
		for (int i = 0; i < array.Length; i++)
		{
			string text = array[i];
			stringBuilder.AppendFormat("\"{0}\" ", Regex.Replace(Regex.Replace(text, "(\\\\*)\"", "$1$1\\\""), "(\\\\+)\\z", "$1$1"));
		}
		return ElevationHelper.RestartElevated(stringBuilder.ToString().Trim());
	}

	public static bool RestartElevated(string arguments)
	{
		if (ElevationHelper.IsAdministrator)
		{
			return true;
		}
		ProcessStartInfo startInfo = new ProcessStartInfo(Application.ExecutablePath);
		startInfo.Verb = "runas";
		startInfo.Arguments = arguments;
		try
		{
			Process.Start(startInfo);
		}
		catch (Win32Exception)
		{
			return false;
		}
		return true;
	}
}
