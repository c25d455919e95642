public class TimeoutWebClient : System.Net.WebClient
{
    private int timeout;

    public int Timeout
    {
        get
        {
            return timeout;
        }

        set
        {
            timeout = value;
        }
    }


    public TimeoutWebClient()
    {
        // Milliseconds, as WebRequest.Timeout expects: 600000 is ten minutes.
        timeout = 600000;
    }


    public TimeoutWebClient(int timeout)
    {
        this.timeout = timeout;
    }

    protected override System.Net.WebRequest GetWebRequest(System.Uri address)
    {
        System.Net.WebRequest request = base.GetWebRequest(address);
        // Read as each request is created, so a new Timeout affects only later requests.
        request.Timeout = timeout;
        return request;
    }
}
