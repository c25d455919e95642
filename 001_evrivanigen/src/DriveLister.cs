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
			DriveItem[] cn_ = DriveSource.cn_;
			for (int j = 0; j < cn_.Length; j++)
			{
				DriveItem driveItem = cn_[j];
				if (!list.Contains(driveItem.ru))
				{
					list.Add(driveItem.ru);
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
