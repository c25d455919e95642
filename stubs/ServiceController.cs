// Stand-in for the Windows service control manager (System.ServiceProcess.ServiceController, whose members throw
// NotImplementedException under Mono), compiled into the CLI only. The named service is EvriVan.Service.exe next to the
// CLI, run by mono-service with the lock file /tmp/<name>.lock: the service is Running while that file exists
// (mono-service holds it and removes it on exit), Stop sends SIGTERM to the process id written in it.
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

		public ServiceControllerStatus Status
		{
			get { return File.Exists(LockFile) ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped; }
		}

		public void Start()
		{
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvriVan.Service.exe");
			Process.Start("mono-service", "-l:" + LockFile + " -n:" + name + " " + exe).WaitForExit();
		}

		public void Stop()
		{
			Process.Start("kill", File.ReadAllText(LockFile).Trim()).WaitForExit();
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
