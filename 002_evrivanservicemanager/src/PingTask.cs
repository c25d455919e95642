/*
 * Sends one request for the connection's suffixed path, checks the response through
 * ValidateResponse and then logs a message naming that path; the status text is set once, when the
 * task is built.
 */
using System.Net;

public class PingTask : StorageRequest {
    protected override void AssignStatus() {
        Status = string.Format(ResourceLookup.GetString(18700), context.SuffixedPath);
    }

    public PingTask(StorageConnection connection) : base(connection) {
        AssignStatus();
    }

    public override bool Do() {
        if(base.Do() == false)
            return false;
        
        // A stopped task skips the request and the log entry but still returns true.
        if(this.isStopped == true)
            return true;
        
        using(WebResponse response = this.ValidateResponse(GetRequest(ResourceLookup.GetString(30297))))
            response.Close();
        
        this.LogError(string.Format(ResourceLookup.GetString(18689), context.SuffixedPath));

        return true;
    }
}
