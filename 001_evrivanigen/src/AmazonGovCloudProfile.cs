/*
 * Describes the fixed single-region us-gov-west-1 storage profile. Its endpoint, addressing and
 * signature settings are constants. Every map method returns a new one-entry dictionary keyed by
 * that region code, so the name, API endpoint, website endpoint and signature value share one
 * lookup key.
 */
using System;
using System.Collections.Generic;
using evrivan_lib;

public class AmazonGovCloudProfile : StorageProvider
{
    public const string GovCloudEndpoint = "s3-us-gov-west-1.amazonaws.com";

    public override StorageType StorageType => StorageType.AmazonGovCloud;

    public override string ApiEndpoint
    {
        get => GovCloudEndpoint;
        // The endpoint is read-only here, and any assignment throws NotImplementedException.
        set => throw new NotImplementedException("This is not a modifiable option for this type of cloud service");
    }

    public override bool VirtualHostedPathStyleSupported => true;

    public override int SupportedSignatureVersion => 1;

    public override Dictionary<string, string> GetRegionCodeToNameMap()
    {
        var map = new Dictionary<string, string>();
        map.Add("us-gov-west-1", "US GovCloud");
        return map;
    }

    public override Dictionary<string, string> GetRegionCodeToApiEndpointMap()
    {
        var map = new Dictionary<string, string>();
        // This entry is taken from the getter, so it stays equal to GovCloudEndpoint.
        map.Add("us-gov-west-1", ApiEndpoint);
        return map;
    }

    public override Dictionary<string, string> GetRegionCodeToWebsiteEndpointMap()
    {
        var map = new Dictionary<string, string>();
        map.Add("us-gov-west-1", "s3-website-us-gov-west-1.amazonaws.com");
        return map;
    }

    public override Dictionary<string, int> GetRegionCodeToSupportedSignatureMap()
    {
        var map = new Dictionary<string, int>();
        map.Add("us-gov-west-1", 1);
        return map;
    }
}
