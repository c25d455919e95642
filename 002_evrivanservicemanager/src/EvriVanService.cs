using System;
using System.ServiceProcess;

// The service: answers the CLI on the pipe and mounts the saved drives (run by mono-service on Linux).
public class EvriVanService : ServiceBase
{
	public EvriVanService()
	{
		ServiceName = ServiceSettings.ServiceName;
	}

	protected override void OnStart(string[] args)
	{
		MessageChannel.ServedPipe = ResourceLookup.GetString(17246);
		RemoteLogger.SubscribeEvents();
		foreach (MountConfig config in EntryCache.Entries)
		{
			config.Start();
		}
	}

	protected override void OnStop()
	{
		foreach (MountConfig config in EntryCache.Entries)
		{
			config.Stop();
		}
	}

	private static void Main()
	{
		ServiceBase.Run(new EvriVanService());
	}
}
