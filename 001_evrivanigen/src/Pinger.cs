/*
 * Builds one request from the account, closes the validated response without reading it and logs
 * the account name. Reaching the log and returning true requires GetValidatedResponse to have
 * returned.
 */
using System.Net;

public class Pinger : S3RequestBase
{
    protected override void AssignStatus()
    {
        base.Status = string.Format(StringTable.Get(34920), this.Context.Name);
    }

    public Pinger(StorageAccount account) : base(account)
    {
        this.AssignStatus();
    }

    public override bool Do()
    {
        if (!base.Do())
        {
            return false;
        }
        while (!this.Stopped)
        {
            using (WebResponse webResponse = this.GetValidatedResponse(base.GetRequest(StringTable.Get(34940))))
            {
                webResponse.Close();
            }
            this.LogError(string.Format(StringTable.Get(34928), this.Context.Name));
            return true;
        }
        return true;
    }
}
