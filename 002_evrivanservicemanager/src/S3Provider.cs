/*
 * Describes S3-style storage services as StorageProfile subclasses, each giving its StorageType,
 * API host, virtual-hosted support, default signature version and four region-keyed maps of
 * display name, API endpoint, website endpoint and signature version. Within each class the same
 * region keys appear in all four maps, so a region can be looked up in any of them.
 * IamRoleS3Provider keeps the S3Provider endpoints but serves AccessKey, SecretKey and Token from
 * temporary role credentials fetched over HTTP from the instance metadata service, cached until
 * about a minute before they expire.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Web;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using evrivan_lib;
using Newtonsoft.Json;

public class S3Provider : StorageProfile
{
    /// <summary>
    /// Fixed host returned by ApiEndpoint, also used as the API endpoint of the first region in
    /// GetRegionCodeToApiEndpointMap.
    /// </summary>
    public const string DefaultHost = "s3.amazonaws.com";

    public override StorageType StorageType
    {
        get
        {
            return StorageType.AmazonS3;
        }
    }

    public override string ApiEndpoint
    {
        get
        {
            return DefaultHost;
        }
        set
        {
            // Any assignment throws, including on IamRoleS3Provider instances, which inherit this
            // property.
            throw new NotImplementedException("Setting API endpoint for Amazon S3 is not supported.");
        }
    }

    public override bool VirtualHostedPathStyleSupported
    {
        get
        {
            return true;
        }
    }

    public override int SupportedSignatureVersion
    {
        get
        {
            // Default for the whole service; GetRegionCodeToSupportedSignatureMap gives the
            // per-region value, which is 0 for most regions here.
            return 1;
        }
    }

    /// <summary>
    /// Builds a new dictionary on every call from ten resource ID pairs, key first; the same ten
    /// key IDs appear in the same order in the other three maps. Dictionary.Add throws
    /// ArgumentException if two key IDs resolve to the same text.
    /// </summary>
    public override Dictionary<string, string> GetRegionCodeToNameMap()
    {
        Dictionary<string, string> regionCodeToNameMap = new Dictionary<string, string>();
        regionCodeToNameMap.Add(ResourceLookup.GetString(28885), ResourceLookup.GetString(15968));
        regionCodeToNameMap.Add(ResourceLookup.GetString(12787), ResourceLookup.GetString(12745));
        regionCodeToNameMap.Add(ResourceLookup.GetString(16145), ResourceLookup.GetString(16103));
        regionCodeToNameMap.Add(ResourceLookup.GetString(28838), ResourceLookup.GetString(15942));
        regionCodeToNameMap.Add(ResourceLookup.GetString(15963), ResourceLookup.GetString(15916));
        regionCodeToNameMap.Add(ResourceLookup.GetString(15935), ResourceLookup.GetString(15886));
        regionCodeToNameMap.Add(ResourceLookup.GetString(16079), ResourceLookup.GetString(16094));
        regionCodeToNameMap.Add(ResourceLookup.GetString(16040), ResourceLookup.GetString(16059));
        regionCodeToNameMap.Add(ResourceLookup.GetString(16004), ResourceLookup.GetString(16023));
        regionCodeToNameMap.Add(ResourceLookup.GetString(15895), ResourceLookup.GetString(12781));
        return regionCodeToNameMap;
    }

    public override Dictionary<string, string> GetRegionCodeToApiEndpointMap()
    {
        Dictionary<string, string> regionCodeToApiEndpointMap = new Dictionary<string, string>();
        // The first region takes the fixed DefaultHost through ApiEndpoint instead of a looked-up
        // host.
        regionCodeToApiEndpointMap.Add(ResourceLookup.GetString(28885), ApiEndpoint);
        regionCodeToApiEndpointMap.Add(ResourceLookup.GetString(12787), ResourceLookup.GetString(12489));
        regionCodeToApiEndpointMap.Add(ResourceLookup.GetString(16145), ResourceLookup.GetString(12758));
        regionCodeToApiEndpointMap.Add(ResourceLookup.GetString(28838), ResourceLookup.GetString(12637));
        regionCodeToApiEndpointMap.Add(ResourceLookup.GetString(15963), ResourceLookup.GetString(12576));
        regionCodeToApiEndpointMap.Add(ResourceLookup.GetString(15935), ResourceLookup.GetString(12546));
        regionCodeToApiEndpointMap.Add(ResourceLookup.GetString(16079), ResourceLookup.GetString(12733));
        regionCodeToApiEndpointMap.Add(ResourceLookup.GetString(16040), ResourceLookup.GetString(12701));
        regionCodeToApiEndpointMap.Add(ResourceLookup.GetString(16004), ResourceLookup.GetString(12669));
        regionCodeToApiEndpointMap.Add(ResourceLookup.GetString(15895), ResourceLookup.GetString(12514));
        return regionCodeToApiEndpointMap;
    }

    public override Dictionary<string, string> GetRegionCodeToWebsiteEndpointMap()
    {
        Dictionary<string, string> regionCodeToWebsiteEndpointMap = new Dictionary<string, string>();
        // Website endpoints are all looked up by ID, using IDs distinct from those of the API
        // hosts in the previous map.
        regionCodeToWebsiteEndpointMap.Add(ResourceLookup.GetString(28885), ResourceLookup.GetString(12339));
        regionCodeToWebsiteEndpointMap.Add(ResourceLookup.GetString(12787), ResourceLookup.GetString(13178));
        regionCodeToWebsiteEndpointMap.Add(ResourceLookup.GetString(16145), ResourceLookup.GetString(12460));
        regionCodeToWebsiteEndpointMap.Add(ResourceLookup.GetString(28838), ResourceLookup.GetString(13294));
        regionCodeToWebsiteEndpointMap.Add(ResourceLookup.GetString(15963), ResourceLookup.GetString(13261));
        regionCodeToWebsiteEndpointMap.Add(ResourceLookup.GetString(15935), ResourceLookup.GetString(13223));
        regionCodeToWebsiteEndpointMap.Add(ResourceLookup.GetString(16079), ResourceLookup.GetString(12427));
        regionCodeToWebsiteEndpointMap.Add(ResourceLookup.GetString(16040), ResourceLookup.GetString(12387));
        regionCodeToWebsiteEndpointMap.Add(ResourceLookup.GetString(16004), ResourceLookup.GetString(12379));
        regionCodeToWebsiteEndpointMap.Add(ResourceLookup.GetString(15895), ResourceLookup.GetString(13215));
        return regionCodeToWebsiteEndpointMap;
    }

    public override Dictionary<string, int> GetRegionCodeToSupportedSignatureMap()
    {
        Dictionary<string, int> regionCodeToSupportedSignatureMap = new Dictionary<string, int>();
        // Two regions, those under IDs 15963 and 16004, map to 1; the other eight map to 0,
        // differing from the service default of 1.
        regionCodeToSupportedSignatureMap.Add(ResourceLookup.GetString(28885), 0);
        regionCodeToSupportedSignatureMap.Add(ResourceLookup.GetString(12787), 0);
        regionCodeToSupportedSignatureMap.Add(ResourceLookup.GetString(16145), 0);
        regionCodeToSupportedSignatureMap.Add(ResourceLookup.GetString(28838), 0);
        regionCodeToSupportedSignatureMap.Add(ResourceLookup.GetString(15963), 1);
        regionCodeToSupportedSignatureMap.Add(ResourceLookup.GetString(15935), 0);
        regionCodeToSupportedSignatureMap.Add(ResourceLookup.GetString(16079), 0);
        regionCodeToSupportedSignatureMap.Add(ResourceLookup.GetString(16040), 0);
        regionCodeToSupportedSignatureMap.Add(ResourceLookup.GetString(16004), 1);
        regionCodeToSupportedSignatureMap.Add(ResourceLookup.GetString(15895), 0);
        return regionCodeToSupportedSignatureMap;
    }
}

public class S3CompatibleProvider : StorageProfile
{
    /// <summary>
    /// Null until ApiEndpoint is assigned; every map below reads whatever value is current at call
    /// time.
    /// </summary>
    private String apiEndpoint;

    public override StorageType StorageType
    {
        get
        {
            return StorageType.S3Compatible;
        }
    }

    public override string ApiEndpoint
    {
        get
        {
            return this.apiEndpoint;
        }
        set
        {
            this.apiEndpoint = value;
        }
    }

    public override bool VirtualHostedPathStyleSupported
    {
        // Returns false, unlike the Amazon profiles in this file, which return true.
        get
        {
            return false;
        }
    }

    public override int SupportedSignatureVersion
    {
        get
        {
            return 0;
        }
    }

    /// <summary>
    /// Each map holds one region, keyed by resource ID 28893 rather than the IDs used by
    /// S3Provider, with a literal display name.
    /// </summary>
    public override Dictionary<string, string> GetRegionCodeToNameMap()
    {
        Dictionary<string, string> regionCodeToNameMap = new Dictionary<string, string>();
        regionCodeToNameMap.Add(ResourceLookup.GetString(28893), "US Standard");
        return regionCodeToNameMap;
    }

    public override Dictionary<string, string> GetRegionCodeToApiEndpointMap()
    {
        Dictionary<string, string> regionCodeToApiEndpointMap = new Dictionary<string, string>();
        // Uses the current ApiEndpoint, so the value is null if it has not been set; Dictionary
        // allows null values, so this does not throw.
        regionCodeToApiEndpointMap.Add(ResourceLookup.GetString(28893), ApiEndpoint);
        return regionCodeToApiEndpointMap;
    }

    public override Dictionary<string, string> GetRegionCodeToWebsiteEndpointMap()
    {
        Dictionary<string, string> regionCodeToWebsiteEndpointMap = new Dictionary<string, string>();
        // The website endpoint is the same host as the API endpoint.
        regionCodeToWebsiteEndpointMap.Add(ResourceLookup.GetString(28893), ApiEndpoint);
        return regionCodeToWebsiteEndpointMap;
    }

    public override Dictionary<string, int> GetRegionCodeToSupportedSignatureMap()
    {
        Dictionary<string, int> regionCodeToSupportedSignatureMap = new Dictionary<string, int>();
        regionCodeToSupportedSignatureMap.Add(ResourceLookup.GetString(28893), 0);
        return regionCodeToSupportedSignatureMap;
    }
}

public class AmazonChinaProvider : StorageProfile
{
    /// <summary>
    /// Single fixed host for the one region this profile exposes; the setter rejects changes.
    /// </summary>
    public const string ChinaHost = "s3.cn-north-1.amazonaws.com.cn";

    public override StorageType StorageType
    {
        get
        {
            return StorageType.AmazonChina;
        }
    }

    public override string ApiEndpoint
    {
        get
        {
            return ChinaHost;
        }
        set
        {
            throw new NotImplementedException("Setting API endpoint for this storage service is not supported.");
        }
    }

    public override bool VirtualHostedPathStyleSupported
    {
        get
        {
            return true;
        }
    }

    public override int SupportedSignatureVersion
    {
        get
        {
            return 1;
        }
    }

    public override Dictionary<string, string> GetRegionCodeToNameMap()
    {
        Dictionary<string, string> regionCodeToNameMap = new Dictionary<string, string>();
        // All four maps use the same literal region code, so a lookup by that code succeeds in
        // each.
        regionCodeToNameMap.Add("cn-north-1", "China (Beijing)");
        return regionCodeToNameMap;
    }

    public override Dictionary<string, string> GetRegionCodeToApiEndpointMap()
    {
        Dictionary<string, string> regionCodeToApiEndpointMap = new Dictionary<string, string>();
        regionCodeToApiEndpointMap.Add("cn-north-1", ApiEndpoint);
        return regionCodeToApiEndpointMap;
    }

    public override Dictionary<string, string> GetRegionCodeToWebsiteEndpointMap()
    {
        Dictionary<string, string> regionCodeToWebsiteEndpointMap = new Dictionary<string, string>();
        regionCodeToWebsiteEndpointMap.Add("cn-north-1", "s3-website.cn-north-1.amazonaws.com.cn");
        return regionCodeToWebsiteEndpointMap;
    }

    public override Dictionary<string, int> GetRegionCodeToSupportedSignatureMap()
    {
        Dictionary<string, int> regionCodeToSupportedSignatureMap = new Dictionary<string, int>();
        regionCodeToSupportedSignatureMap.Add("cn-north-1", 1);
        return regionCodeToSupportedSignatureMap;
    }
}

public class AmazonGovCloudProvider : StorageProfile
{
    /// <summary>
    /// Fixed host for the one GovCloud region; the setter below rejects changes.
    /// </summary>
    public const string GovCloudHost = "s3-us-gov-west-1.amazonaws.com";

    public override StorageType StorageType
    {
        get
        {
            return StorageType.AmazonGovCloud;
        }
    }

    public override string ApiEndpoint
    {
        get
        {
            return GovCloudHost;
        }
        set
        {
            throw new NotImplementedException("Setting API endpoint for this storage service is not supported.");
        }
    }

    public override bool VirtualHostedPathStyleSupported
    {
        get
        {
            return true;
        }
    }

    public override int SupportedSignatureVersion
    {
        get
        {
            return 1;
        }
    }

    public override Dictionary<string, string> GetRegionCodeToNameMap()
    {
        Dictionary<string, string> regionCodeToNameMap = new Dictionary<string, string>();
        // Same single-region pattern as AmazonChinaProvider, with literal codes and names instead
        // of resource IDs.
        regionCodeToNameMap.Add("us-gov-west-1", "AWS GovCloud (US)");
        return regionCodeToNameMap;
    }

    public override Dictionary<string, string> GetRegionCodeToApiEndpointMap()
    {
        Dictionary<string, string> regionCodeToApiEndpointMap = new Dictionary<string, string>();
        regionCodeToApiEndpointMap.Add("us-gov-west-1", ApiEndpoint);
        return regionCodeToApiEndpointMap;
    }

    public override Dictionary<string, string> GetRegionCodeToWebsiteEndpointMap()
    {
        Dictionary<string, string> regionCodeToWebsiteEndpointMap = new Dictionary<string, string>();
        regionCodeToWebsiteEndpointMap.Add("us-gov-west-1", "s3-website-us-gov-west-1.amazonaws.com");
        return regionCodeToWebsiteEndpointMap;
    }

    public override Dictionary<string, int> GetRegionCodeToSupportedSignatureMap()
    {
        Dictionary<string, int> regionCodeToSupportedSignatureMap = new Dictionary<string, int>();
        regionCodeToSupportedSignatureMap.Add("us-gov-west-1", 1);
        return regionCodeToSupportedSignatureMap;
    }
}

/// <summary>
/// Takes endpoints and region maps from S3Provider and replaces only the credentials: AccessKey,
/// SecretKey and Token each run a refresh check before returning, and their setters discard
/// assigned values.
/// </summary>
public class IamRoleS3Provider : S3Provider
{
    /// <summary>
    /// Requesting this path alone returns the role name; appending the role name returns that
    /// role's credentials as JSON.
    /// </summary>
    private static string IAM_SEC_CRED_BASE_URL = "http://169.254.169.254/latest/meta-data/iam/security-credentials/";

    /// <summary>
    /// Cached after the first non-empty lookup and never cleared, so later calls skip the role
    /// request.
    /// </summary>
    private string rolename;
    private string accessKeyId;
    private string secretAccessKey;
    private string secretToken;
    /// <summary>
    /// Starts at the local current time, so the first credential read refreshes unless LoadFromFile
    /// has already set a later expiry; each successful parse replaces it with the expiry from the
    /// JSON.
    /// </summary>
    private DateTime expiration = DateTime.Now;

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
            updateCreds();
            return accessKeyId;
        }
        // Empty setter: assigned values are dropped and the getter always serves role credentials.
        set { }
    }

    public override string SecretKey
    {
        get
        {
            updateCreds();
            return secretAccessKey;
        }
        set { }
    }

    public override string Token
    {
        get
        {
            // Reading AccessKey, SecretKey and Token one after another fetches at most once when
            // the fetch succeeds and the returned expiration is more than a minute away, because
            // the first call moves expiration forward.
            updateCreds();
            return secretToken;
        }
    }

    private void updateCreds()
    {
        // Credentials count as current while more than one minute remains. Example: with
        // expiration 12:00:00 UTC, at 11:58:30 the check is 11:59:30 < 12:00:00, so cached values
        // return; at 11:59:30 it is 12:00:30, not less, so a fetch runs. ToUniversalTime puts the
        // local initial value and the parsed value on the same clock.
        if (DateTime.UtcNow.AddMinutes(1) < expiration.ToUniversalTime())
        {
            return;
        }
        // On a failed fetch getCreds returns null and UpdateToken logs and keeps the old values
        // and expiration, so every later read tries the network again.
        UpdateToken(getCreds());
    }

    /// <summary>
    /// Loads credentials from a local file path taken from ResourceLookup, in the same JSON shape
    /// as the metadata response; File.ReadAllText exceptions are not caught here, and these values
    /// are replaced once the refresh condition in updateCreds is met.
    /// </summary>
    public void LoadFromFile()
    {
        UpdateToken(File.ReadAllText(ResourceLookup.GetString(12863)));
    }

    private void UpdateToken(string json)
    {
        // Null or empty input comes from a failed fetch; returning leaves all four fields
        // unchanged.
        if (string.IsNullOrEmpty(json))
        {
            FileLogger.Instance.Error("Failed to get credentials for IAM role. Retrying...");
            return;
        }
        using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
        {
            // Scans every token and treats any string value equal to one of the four names as a
            // key, reading the next token as its value; other names are skipped, and an absent
            // name leaves that field as it was.
            while (reader.Read())
            {
                if (reader.Value != null)
                {
                    if (reader.Value is string)
                    {
                        switch ((string)reader.Value)
                        {
                            case "AccessKeyId":
                                reader.Read();
                                accessKeyId = (string)reader.Value;
                                break;
                            case "SecretAccessKey":
                                reader.Read();
                                secretAccessKey = (string)reader.Value;
                                break;
                            case "Token":
                                reader.Read();
                                secretToken = (string)reader.Value;
                                break;
                            case "Expiration":
                                reader.Read();
                                // Relies on the JSON reader having parsed the date text into a
                                // DateTime; any other token type makes this cast throw
                                // InvalidCastException.
                                expiration = (DateTime)reader.Value;
                                break;
                        }
                    }
                }
            }
            reader.Close();
        }
    }

    /// <summary>
    /// Returns the raw JSON body for the role, or null when the role name is empty or the request
    /// fails for any reason, with the error logged.
    /// </summary>
    private string getCreds()
    {
        string creds = null;

        if (string.IsNullOrEmpty(this.getRolename()))
        {
            FileLogger.Instance.Error("IAM role name is empty");
            return null;
        }

        try
        {
            // getRolename is called again here; after the check above it returns the cached name
            // without another request.
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(IAM_SEC_CRED_BASE_URL + this.getRolename());
            req.KeepAlive = false;
            req.Proxy = ProxyResolver.CreateProxy();
            // The 3000 ms timeout bounds how long a read of the credential properties can block
            // when the metadata service does not answer.
            req.Timeout = 3000;
            req.Method = "GET";
            req.ContentLength = 0;
            req.UserAgent = AppInfo.ProductSummary;
            using (WebResponse res = req.GetResponse())
            {
                using (var reader = new StreamReader(res.GetResponseStream()))
                {
                    creds = reader.ReadToEnd();
                    reader.Close();
                    reader.Dispose();
                }
                res.Close();
            }
        }
        catch (Exception ex)
        {
            FileLogger.Instance.Error(string.Format("Failed to get credentials for IAM role {0}{1}", AppInfo.CompanyName, ex));
        }

        return creds;
    }

    /// <summary>
    /// The whole response body becomes the role name. When the request fails, rolename stays null,
    /// so the next call repeats the lookup.
    /// </summary>
    private string getRolename()
    {
        if (!string.IsNullOrEmpty(rolename))
        {
            return rolename;
        }
        try
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(IAM_SEC_CRED_BASE_URL);
            req.KeepAlive = false;
            req.Proxy = ProxyResolver.CreateProxy();
            req.Timeout = 3000;
            req.Method = "GET";
            req.ContentLength = 0;
            req.UserAgent = AppInfo.ProductSummary;
            using (WebResponse res = req.GetResponse())
            {
                using (var reader = new StreamReader(res.GetResponseStream()))
                {
                    rolename = reader.ReadToEnd();
                    reader.Close();
                    reader.Dispose();
                }
                res.Close();
            }
        }
        catch (Exception ex)
        {
            FileLogger.Instance.Error(string.Format("Failed to get IAM role name {0}{1}", AppInfo.CompanyName, ex));
        }
        return rolename;
    }
}
