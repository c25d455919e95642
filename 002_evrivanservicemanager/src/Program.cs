/*
 * Command-line front end for the storage mount service. The first argument is matched against
 * resource strings. Commands checked before the administrator test run unelevated and talk to the
 * running service through HostClient. The rest control a Windows service by name and need
 * elevation; otherwise the tool relaunches itself elevated. Request/reply commands subscribe a
 * small handler object to a HostClient event, send the request, and then poll that handler's flag
 * every 100 ms until the reply callback sets it. Any exception is printed, and the tool waits for
 * a key press.
 */
using System;
using System.ServiceProcess;
using System.Threading;

using evrivan_lib;

internal sealed class Program
{
	private static void Main(string[] args)
	{
		try
		{
			if (args.Length < 1)
			{
				PrintUsage();
			}
			else if (ResourceLookup.GetString(741) == args[0])
			{
				AddAmazonDrive(args);
			}
			else if (ResourceLookup.GetString(766) == args[0])
			{
				AddCompatibleDrive(args);
			}
			else if (ResourceLookup.GetString(759) == args[0])
			{
				RemoveDrive(args[1].ToUpper());
			}
			else if (ResourceLookup.GetString(752) == args[0])
			{
				ListDrives();
			}
			else if (ResourceLookup.GetString(714) == args[0])
			{
				RequestUploads();
			}
			else if (ResourceLookup.GetString(706) == args[0] || ResourceLookup.GetString(720) == args[0])
			{
				ConnectToService();
				HostClient.SendNote(args[1]);
			}
			else if (ResourceLookup.GetString(685) == args[0] || ResourceLookup.GetString(697) == args[0])
			{
				ConnectToService();
				HostClient.SendRegistrationRequest();
			}
			else if (ResourceLookup.GetString(688) == args[0])
			{
				SetAccount(args[1]);
			}
			else if (ResourceLookup.GetString(650) == args[0])
			{
				SetTimeout(long.Parse(args[1]));
			}
			else if (!ElevationHelper.IsAdministrator)
			{
				if (!ElevationHelper.RelaunchWithArgs(args))
				{
					Console.WriteLine(ResourceLookup.GetString(656));
				}
			}
			else if (ResourceLookup.GetString(646) == args[0])
			{
				StartService(args[1]);
			}
			else if (ResourceLookup.GetString(641) == args[0])
			{
				StopService(args[1]);
			}
			else if (ResourceLookup.GetString(667) == args[0])
			{
				RestartService(args[1]);
			}
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.ToString());
			Console.WriteLine(ResourceLookup.GetString(600));
			Console.ReadKey();
		}
	}

	private static void StartService(string serviceName)
	{
		ServiceController serviceController = new ServiceController(serviceName);
		// Only a fully stopped service is started; pending or paused states are left alone.
		if (ServiceControllerStatus.Stopped == serviceController.Status)
		{
			serviceController.Start();
		}
	}

	private static void StopService(string serviceName)
	{
		ServiceController serviceController = new ServiceController(serviceName);
		if (ServiceControllerStatus.Running == serviceController.Status)
		{
			serviceController.Stop();
		}
	}

	private static void RestartService(string serviceName)
	{
		StopService(serviceName);
		// A fresh controller re-queries status. WaitForStatus throws a timeout exception if the
		// service is not stopped within two minutes, so the start is then skipped.
		new ServiceController(serviceName).WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 2, 0));
		StartService(serviceName);
	}

	private static void PrintUsage()
	{
		Console.WriteLine(ResourceLookup.GetString(570));
	}

	private static void ConnectToService()
	{
		if (new ServiceController(ServiceSettings.ServiceName).Status != ServiceControllerStatus.Running)
		{
			Console.WriteLine(ServiceSettings.ServiceName + ResourceLookup.GetString(1741));
			// Exits with code 1 rather than throwing, so the catch block's key-press wait is
			// bypassed.
			Environment.Exit(1);
		}
		HostClient.Connect();
		// Service log entries are echoed to the console for the rest of the run.
		HostClient.LogEntryReceived += OnLogEntry;
	}

	private static void AddAmazonDrive(string[] args)
	{
		ConnectToService();
		MountConfig config = new MountConfig();
		config.profile = new StorageConnection(StorageType.AmazonS3, args[1], args[2], args[3], null);
		// Only the first character of args[4] is used, uppercased: "e" becomes 'E' followed by the
		// resource suffix.
		config.mountName = char.ToUpper(args[4][0]) + ResourceLookup.GetString(19594);
		HostClient.SendAddDrive(config);
	}

	private static void AddCompatibleDrive(string[] args)
	{
		ConnectToService();
		MountConfig config = new MountConfig();
		// Argument positions shift by one compared with the Amazon form because args[1] is the API
		// endpoint.
		config.profile = new StorageConnection(StorageType.S3Compatible, args[2], args[3], args[4], null);
		(config.profile.Account as S3CompatibleProvider).ApiEndpoint = args[1];
		config.mountName = char.ToUpper(args[5][0]) + ResourceLookup.GetString(19594);
		HostClient.SendAddDrive(config);
	}

	private static void RemoveDrive(string letter)
	{
		StartHandler handler = new StartHandler();
		handler.Letter = letter;
		ConnectToService();
		handler.Completed = false;
		HostClient.DrivesReceived += handler.Handle;
		HostClient.SendDrivesRequest();
		// There is no timeout: the loop ends only when the service answers the drive request.
		while (!handler.Completed)
		{
			Thread.Sleep(100);
		}
	}

	private static void ListDrives()
	{
		StatusReporter reporter = new StatusReporter();
		ConnectToService();
		reporter.Reported = false;
		HostClient.DrivesReceived += reporter.Report;
		HostClient.SendDrivesRequest();
		while (!reporter.Reported)
		{
			Thread.Sleep(100);
		}
	}

	private static void RequestUploads()
	{
		ConnectToService();
		HostClient.SendUploadsRequest();
	}

	private static void SetAccount(string accountName)
	{
		AccountApplier applier = new AccountApplier();
		applier.AccountName = accountName;
		ConnectToService();
		applier.Applied = false;
		HostClient.SettingsReceived += applier.ApplyAccount;
		HostClient.SendSettingsRequest();
		while (!applier.Applied)
		{
			Thread.Sleep(100);
		}
	}

	private static void SetTimeout(long timestamp)
	{
		TimeoutHandler handler = new TimeoutHandler();
		handler.Timestamp = timestamp;
		ConnectToService();
		handler.TimedOut = false;
		HostClient.SettingsReceived += handler.ApplyTimestamp;
		HostClient.SendSettingsRequest();
		while (!handler.TimedOut)
		{
			Thread.Sleep(100);
		}
	}

	private static void OnLogEntry(FileLogger.LogEntry entry)
	{
		Console.WriteLine(FileLogger.FormatEntry(entry));
	}

	private sealed class StartHandler
	{
		public bool Completed;
		public string Letter;

		/// <summary>
		/// Compares only the first character of each mount name with the letter, which Main has
		/// already uppercased. Only the first match is removed. Completed is set even with no
		/// match, so the caller's wait loop still ends.
		/// </summary>
		public void Handle(MountConfig[] configs)
		{
			foreach (MountConfig config in configs)
			{
				if (this.Letter[0] == config.mountName[0])
				{
					HostClient.SendRemoveDrive(config.accountId);
					break;
				}
			}
			Completed = true;
		}
	}

	private sealed class StatusReporter
	{
		public bool Reported;

		public void Report(MountConfig[] configs)
		{
			foreach (MountConfig config in configs)
			{
				// Prints one line per mount: access key, suffixed path and mount name.
				Console.WriteLine(ResourceLookup.GetString(1697), config.profile.Account.AccessKey, config.profile.SuffixedPath, config.mountName);
			}
			Reported = true;
		}
	}

	private sealed class AccountApplier
	{
		public bool Applied;
		public string AccountName;

		/// <summary>
		/// Read-modify-write: takes the settings the service sent, changes only AccountName, and
		/// sends the whole settings object back.
		/// </summary>
		public void ApplyAccount(AppConfig config)
		{
			config.AccountName = this.AccountName;
			HostClient.SendSettings(config);
			Applied = true;
		}
	}

	private sealed class TimeoutHandler
	{
		public bool TimedOut;
		public long Timestamp;

		public void ApplyTimestamp(AppConfig config)
		{
			// A positive value enables the timeout and stores it. Zero or a negative value, for
			// example 0, disables it and leaves the stored TimeoutValue unchanged.
			config.TimeoutEnabled.BoolValue = this.Timestamp > 0L;
			if (this.Timestamp > 0L)
			{
				config.TimeoutValue.LongValue = this.Timestamp;
			}
			HostClient.SendSettings(config);
			TimedOut = true;
		}
	}
}
