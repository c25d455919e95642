/*
 * Lists the letters A to Z that are neither used by a drive on this machine nor claimed by a
 * cached mount configuration. Each candidate is built as the letter plus resource string 19594.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

public static class DriveLetters
{
    public static String[] FreeDriveLetters
    {
        get
        {
            List<String> drives = new List<String>();
            DriveInfo[] all_drives = DriveInfo.GetDrives();

            for (int i = 0; i < all_drives.Length; ++i)
            {
                // Trailing backslashes are trimmed from each root name, so a root such as "C:\" is
                // kept as "C:".
                drives.Add(all_drives[i].Name.Trim('\\'));
            }

            MountConfig[] configs = EntryCache.Entries;
            for (int i = 0; i < configs.Length; ++i)
            {
                MountConfig config = configs[i];

                // Configured mount names are merged in without duplicates. The list only feeds
                // Contains, so this check affects its size, not the result.
                if (!drives.Contains(config.mountName))
                {
                    drives.Add(config.mountName);
                }
            }

            List<String> free_drives = new List<String>();

            for (char l = 'A'; l <= 'Z'; ++l)
            {
                String drive = l + ResourceLookup.GetString(19594);

                if (drives.Contains(drive))
                {
                    continue;
                }

                free_drives.Add(drive);
            }

            return free_drives.ToArray();
        }
    }
}
