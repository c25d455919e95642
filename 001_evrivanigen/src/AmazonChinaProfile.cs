/*
 * Describes the fixed single-region cn-north-1 storage profile. Its endpoint, addressing and
 * signature settings are constants. Each map method builds a fresh one-entry dictionary keyed by
 * the same region code, so a caller can look up the name, API endpoint, website endpoint and
 * signature value with one key.
 */
using System;
using System.Collections.Generic;
using evrivan_lib;

public class AmazonChinaProfile : StorageProvider
{
    public const string ChinaEndpoint = "s3.cn-north-1.amazonaws.com.cn";

    public override StorageType StorageType => StorageType.AmazonChina;

    public override string ApiEndpoint
    {
        get => ChinaEndpoint;
        // Assigning throws, so this profile's endpoint can only be read.
        set => throw new NotImplementedException("This is not a modifiable option for this type of cloud service");
    }

    public override bool VirtualHostedPathStyleSupported => true;

    public override int SupportedSignatureVersion => 1;

    public override Dictionary<string, string> GetRegionCodeToNameMap()
    {
        var map = new Dictionary<string, string>();
        map.Add("cn-north-1", "Beijing Region");
        return map;
    }

    public override Dictionary<string, string> GetRegionCodeToApiEndpointMap()
    {
        var map = new Dictionary<string, string>();
        // This entry reads the getter, so it always equals ChinaEndpoint.
        map.Add("cn-north-1", ApiEndpoint);
        return map;
    }

    public override Dictionary<string, string> GetRegionCodeToWebsiteEndpointMap()
    {
        var map = new Dictionary<string, string>();
        map.Add("cn-north-1", "s3-website.cn-north-1.amazonaws.com.cn");
        return map;
    }

    public override Dictionary<string, int> GetRegionCodeToSupportedSignatureMap()
    {
        var map = new Dictionary<string, int>();
        map.Add("cn-north-1", 1);
        return map;
    }
}
