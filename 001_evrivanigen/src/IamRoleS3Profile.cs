/*
 * Supplies S3 credentials from the instance's role metadata service and renews them lazily. Each
 * credential getter calls CheckExpire. Once the cached expiry is within a minute, it gets the role
 * name from GetIamRole (fetched once, then cached), requests that role's credential JSON, and
 * passes it to Refresh, which parses it into the cached fields. LoadCredentialsFromFile feeds the
 * same parser from a configured file instead.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;
using evrivan_lib;

public class IamRoleS3Profile : AmazonS3Profile
{
    /// <summary>
    /// A request to this address returns the role name, and ProcessWebRequest appends that name to
    /// it to fetch the role's credential document.
    /// </summary>
    private static string getTokenEndpoint = "http://169.254.169.254/latest/meta-data/iam/security-credentials/";
    private string iamRole;
    private string accessKey;
    private string secretKey;
    private string token;
    /// <summary>
    /// Starts at the current time, so the first credential read triggers a fetch unless credentials
    /// were loaded from file first.
    /// </summary>
    private DateTime expiresAt = DateTime.Now;

    public override StorageType StorageType
    {
        get
        {
            return StorageType.AmazonS3ViaIAMRole;
        }
    }

    public override string AccessKey
    {
        get
        {
            this.CheckExpire();
            return this.accessKey;
        }
        // Assignments are ignored; the value always comes from the cached role credentials.
        set
        {
        }
    }

    public override string SecretKey
    {
        get
        {
            this.CheckExpire();
            return this.secretKey;
        }
        set
        {
        }
    }

    public override string Token
    {
        get
        {
            this.CheckExpire();
            return this.token;
        }
    }

    private void CheckExpire()
    {
        // Renews a minute early so callers don't get keys that are about to lapse. Example: with
        // expiry at 12:00 UTC and now at 11:59:30, now plus one minute is 12:00:30, which is not
        // earlier, so a refresh runs.
        if (DateTime.UtcNow.AddMinutes(1) >= this.expiresAt.ToUniversalTime())
        {
            // A failed fetch returns null, and Refresh only logs it, so the old values and expiry
            // stay and the next read tries again.
            this.Refresh(this.ProcessWebRequest());
        }
    }

    public void LoadCredentialsFromFile()
    {
        this.Refresh(File.ReadAllText(AppConfig.IamCredentialsFile));
    }

    private void Refresh(string response)
    {
        // On missing input the previous credentials and expiry are left untouched.
        if (String.IsNullOrEmpty(response))
        {
            Logger.Instance.Error("Cannot retrieve IAM secret key from local file.");
            return;
        }

        using (JsonTextReader jsonReader = new JsonTextReader(new StringReader(response)))
        {
            while (jsonReader.Read())
            {
                if (jsonReader.Value != null)
                {
                    // Property names arrive as string-valued tokens, and when one matches, the
                    // following Read moves onto its value.
                    if (jsonReader.Value is string)
                    {
                        switch ((string)jsonReader.Value)
                        {
                            case "AccessKeyId":
                                jsonReader.Read();
                                this.accessKey = (string)jsonReader.Value;
                                break;

                            case "SecretAccessKey":
                                jsonReader.Read();
                                this.secretKey = (string)jsonReader.Value;
                                break;

                            case "Token":
                                jsonReader.Read();
                                this.token = (string)jsonReader.Value;
                                break;

                            case "Expiration":
                                jsonReader.Read();
                                // By default the reader turns an ISO date string into a DateTime,
                                // which lets this cast succeed.
                                this.expiresAt = (DateTime)jsonReader.Value;
                                break;
                        }
                    }
                }
            }
            jsonReader.Close();
        }
    }

    private string ProcessWebRequest()
    {
        string JSON = null;

        // GetIamRole caches its result, so the second call below reuses the name instead of making
        // another request.
        if (String.IsNullOrEmpty(this.GetIamRole()))
        {
            Logger.Instance.Error("Cannot retrieve IAM role, it might not been associated to this account.");
            return null;
        }

        try
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(getTokenEndpoint + this.GetIamRole());

            // A three-second limit makes an unreachable metadata service fail fast instead of
            // stalling the credential getter.
            webRequest.Timeout = 3000;
            webRequest.Method = AppConfig.RequestMethod;
            webRequest.Proxy = ProxyProvider.GetProxy();
            webRequest.KeepAlive = false;
            webRequest.UserAgent = AppConfig.FullInfo;
            webRequest.ContentLength = 0;

            using (WebResponse response = webRequest.GetResponse())
            using (var stream = new StreamReader(response.GetResponseStream()))
            {
                JSON = stream.ReadToEnd();
                stream.Close();
                response.Close();
            }
        }
        catch (Exception ex)
        {
            // Errors are logged, not thrown, so JSON stays null and Refresh treats that as no
            // data.
            Logger.Instance.Error(String.Format("Fail to access {0} - {1}", AppConfig.CompanyName, ex));
        }

        return JSON;
    }

    private string GetIamRole()
    {
        // Cached after the first successful read, while a failed attempt leaves it empty so the
        // next call retries.
        if (!String.IsNullOrEmpty(this.iamRole))
        {
            return this.iamRole;
        }

        try
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(getTokenEndpoint);

            webRequest.Timeout = 3000;
            webRequest.Method = AppConfig.RequestMethod;
            webRequest.Proxy = ProxyProvider.GetProxy();
            webRequest.KeepAlive = false;
            webRequest.UserAgent = AppConfig.FullInfo;
            webRequest.ContentLength = 0;

            using (WebResponse response = webRequest.GetResponse())
            using (var stream = new StreamReader(response.GetResponseStream()))
            {
                this.iamRole = stream.ReadToEnd();
                stream.Close();
                response.Close();
            }
        }
        catch (Exception ex)
        {
            Logger.Instance.Error(String.Format("Fail to access {0} - {1}", AppConfig.CompanyName, ex));
        }

        return this.iamRole;
    }
}
