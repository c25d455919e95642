// Stand-in for the Windows service control manager (System.ServiceProcess.ServiceController, whose members throw
// NotImplementedException under Mono), compiled into the CLI only. The named service is EvriVan.Service.exe next to the
// CLI, run by mono-service with the lock file /tmp/<name>.lock: the service is Running while the process whose id
// mono-service wrote in that file is alive; Stop sends it SIGTERM and waits until it has ended.
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
	public enum ServiceControllerStatus
	{
		Stopped = 1,
		Running = 4
	}

	public class ServiceController
	{
		private string name;

		public ServiceController(string name)
		{
			this.name = name;
		}

		private string LockFile
		{
			get { return Path.Combine(Path.GetTempPath(), name + ".lock"); }
		}

		// the id of the service's process, 0 when it is not running (a hard-killed service leaves its lock file)
		private int ProcessId
		{
			get
			{
				int id;
				if (File.Exists(LockFile) && int.TryParse(File.ReadAllText(LockFile).Trim(), out id) && Directory.Exists("/proc/" + id))
				{
					return id;
				}
				return 0;
			}
		}

		public ServiceControllerStatus Status
		{
			get { return ProcessId != 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped; }
		}

		public void Start()
		{
			File.Delete(LockFile); // left by a service that was killed: mono-service would not start with it
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvriVan.Service.exe");
			Process.Start("mono-service", "-l:" + LockFile + " -n:" + name + " " + exe).WaitForExit();
		}

		public void Stop()
		{
			int id = ProcessId;
			if (id == 0)
			{
				return;
			}
			Process.Start("kill", id.ToString()).WaitForExit();
			while (Directory.Exists("/proc/" + id))
			{
				Thread.Sleep(100);
			}
		}

		public void WaitForStatus(ServiceControllerStatus status, TimeSpan timeout)
		{
			DateTime end = DateTime.Now + timeout;
			while (Status != status)
			{
				if (DateTime.Now > end)
				{
					throw new TimeoutException();
				}
				Thread.Sleep(100);
			}
		}
	}
}
