/*
 * Checks whether the current Windows user is in the Administrators role. If not, it restarts this
 * executable with a looked-up shell verb. RelaunchWithArgs escapes and joins each argument, then
 * hands the result to RelaunchElevated.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

public static class ElevationHelper
{
    public static bool IsAdministrator
    {
        get
        {
            WindowsPrincipal windowsPrincipal;
            bool result;
            using (WindowsIdentity current = WindowsIdentity.GetCurrent())
            {
                windowsPrincipal = new WindowsPrincipal(current);
                result = windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            return result;
        }
    }

    public static bool RelaunchWithArgs(string[] args)
    {
        StringBuilder stringBuilder = new StringBuilder();
        for (int i = 0; i < args.Length; i++)
        {
            string arg = args[i];
            // Doubles any backslashes before a quote, escapes the quote itself, and doubles
            // trailing backslashes. For example, a"b becomes a\"b and c:\dir\ becomes c:\dir\\.
            stringBuilder.AppendFormat(ResourceLookup.GetString(24814), Regex.Replace(Regex.Replace(arg, "(\\\\*)\"", "$1$1\\\""), "(\\\\+)\\z", "$1$1"));
        }
        return ElevationHelper.RelaunchElevated(stringBuilder.ToString().Trim());
    }

    public static bool RelaunchElevated(string arguments)
    {
        // An existing administrator gets true and nothing is started. Otherwise it returns true
        // once the new process starts, and false if Process.Start throws Win32Exception.
        if (!ElevationHelper.IsAdministrator)
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo(Application.ExecutablePath);
            processStartInfo.Verb = ResourceLookup.GetString(24811);
            processStartInfo.Arguments = arguments;
            try
            {
                Process.Start(processStartInfo);
            }
            catch (Win32Exception)
            {
                return false;
            }
            return true;
        }
        return true;
    }
}
