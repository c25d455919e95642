/*
 * Finds drive letters that are not in use: it collects the names the OS reports plus each
 * DriveSource entry's mountName, then returns every "A:" through "Z:" missing from that set, in
 * alphabetical order.
 */
using System;
using System.Collections.Generic;
using System.IO;

public static class DriveLister
{
	public static string[] AvailableDriveNames
	{
		get
		{
			List<string> list = new List<string>();
			DriveInfo[] drives = DriveInfo.GetDrives();
			for (int i = 0; i < drives.Length; i++)
			{
				DriveInfo driveInfo = drives[i];
				list.Add(driveInfo.Name.Trim('\\'));
			}
			DriveItem[] entries = DriveSource.Entries;
			for (int j = 0; j < entries.Length; j++)
			{
				DriveItem driveItem = entries[j];
				if (!list.Contains(driveItem.mountName))
				{
					list.Add(driveItem.mountName);
				}
			}
			List<string> list2 = new List<string>();
			char c = 'A';
			while (c <= 'Z')
			{
				string item = c + ":";
				if (!list.Contains(item))
				{
					list2.Add(item);
				}
				c += '\u0001';
			}
			return list2.ToArray();
		}
	}
}
