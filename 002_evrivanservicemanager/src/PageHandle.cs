using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

public class PageHandle
{
	private Queue<StorageRequest> pending = new Queue<StorageRequest>();
	private long maxConcurrency;
	private long running = 0;

	public PageHandle(long maxConcurrency)
	{
		this.maxConcurrency = maxConcurrency;
	}

	public long MaxConcurrency
	{
		get
		{
			return maxConcurrency;
		}
		set
		{
			lock(pending)
			{
				maxConcurrency = value;
			}
		}
	}

	public static bool Execute(StorageRequest request)
	{
		bool success = false;
		request.State = 9;
		while(true)
		{
			try
			{
				success = request.Do();
				break;
			}
			catch(WebException ex)
			{
				request.HandleWebException(ex);
				if(ex.Response != null)
				{
					ex.Response.Close();
					break;
				}
				request.ErrorCode = ex.Status.ToString();
				request.ErrorMessage = ex.Message;
				if(request.isStopped || ++request.Retries >= AppInfo.MaxRetries)
				{
					break;
				}
			}
			catch(Exception ex)
			{
				request.AppendStatusAndTrace(ex.ToString());
				break;
			}
		}

		request.State = request.isStopped ? 7 : (success ? TransferTask.JobStatus.Done : 6);
		success = TransferTask.JobStatus.Done == request.State;
		request.Finally();
		request.IsDone = true;
		return success;
	}

	public void Enqueue(StorageRequest request)
	{
		lock(pending)
		{
			request.queue = this;
			request.State = 8;
			pending.Enqueue(request);
			if(running < maxConcurrency)
			{
				running++;
				Thread worker = new Thread(Work);
				worker.IsBackground = true;
				worker.Start();
			}
		}
	}

	public void Shutdown()
	{
		lock(pending)
		{
			pending.Clear();
		}
	}

	private void Work()
	{
		while(true)
		{
			StorageRequest request;
			lock(pending)
			{
				if(pending.Count == 0 || running > maxConcurrency)
				{
					running--;
					return;
				}
				request = pending.Dequeue();
			}
			Execute(request);
		}
	}
}
