/*
 * Describes the standard multi-region storage profile, which has a fixed default endpoint. The
 * four map methods each build a new dictionary over the same ten region codes, so a code found in
 * one map can be looked up in the others. Adding a region means adding it to all four, and reusing
 * a code within one method makes Dictionary.Add throw. Each call returns a separate instance, so
 * callers may change the result without affecting later calls.
 */
using System;
using System.Collections.Generic;
using evrivan_lib;

public class AmazonS3Profile : StorageProvider
{
    public const string DefaultEndpoint = "s3.amazonaws.com";

    public override StorageType StorageType => StorageType.AmazonS3;

    public override string ApiEndpoint
    {
        get => DefaultEndpoint;
        // Assigning throws, so the default endpoint cannot be overridden on this profile.
        set => throw new NotImplementedException("This is not a modifiable option for this type of cloud service");
    }

    public override bool VirtualHostedPathStyleSupported => true;

    /// <summary>
    /// This is a profile-wide value. The per-region map below gives 1 only for eu-central-1 and
    /// ap-northeast-2 and 0 elsewhere, so a lookup by region can differ from it.
    /// </summary>
    public override int SupportedSignatureVersion => 1;

    public override Dictionary<string, string> GetRegionCodeToNameMap()
    {
        var map = new Dictionary<string, string>();
        map.Add("us-east-1", "US Standard Region");
        map.Add("us-west-1", "US West (Northern California) Region");
        map.Add("us-west-2", "US West (Oregon) Region");
        map.Add("eu-west-1", "Europe - Ireland");
        map.Add("eu-central-1", "Europe - Frankfurt");
        map.Add("ap-northeast-1", "Asia-Pacific - Tokyo");
        map.Add("ap-southeast-1", "Asia-Pacific - Singapore");
        map.Add("ap-southeast-2", "Asia-Pacific - Sydney");
        map.Add("ap-northeast-2", "Asia-Pacific - Seoul");
        map.Add("sa-east-1", "South America - Sao Paulo");

        return map;
    }

    public override Dictionary<string, string> GetRegionCodeToApiEndpointMap()
    {
        var map = new Dictionary<string, string>();
        // us-east-1 reuses the fixed default endpoint through the getter instead of a
        // region-specific host name.
        map.Add("us-east-1", ApiEndpoint);
        map.Add("us-west-1", "s3-us-west-1.amazonaws.com");
        map.Add("us-west-2", "s3-us-west-2.amazonaws.com");
        map.Add("eu-west-1", "s3-eu-west-1.amazonaws.com");
        // In both the API and website host names, eu-central-1 and ap-northeast-2 put a dot after
        // "s3" where the other regions use a hyphen.
        map.Add("eu-central-1", "s3.eu-central-1.amazonaws.com");
        map.Add("ap-northeast-1", "s3-ap-northeast-1.amazonaws.com");
        map.Add("ap-southeast-1", "s3-ap-southeast-1.amazonaws.com");
        map.Add("ap-southeast-2", "s3-ap-southeast-2.amazonaws.com");
        map.Add("ap-northeast-2", "s3.ap-northeast-2.amazonaws.com");
        map.Add("sa-east-1", "s3-sa-east-1.amazonaws.com");
        return map;
    }

    public override Dictionary<string, string> GetRegionCodeToWebsiteEndpointMap()
    {
        var map = new Dictionary<string, string>();
        map.Add("us-east-1", "s3-website-us-east-1.amazonaws.com");
        map.Add("us-west-1", "s3-website-us-west-1.amazonaws.com");
        map.Add("us-west-2", "s3-website-us-west-2.amazonaws.com");
        map.Add("eu-west-1", "s3-website-eu-west-1.amazonaws.com");
        map.Add("eu-central-1", "s3-website.eu-central-1.amazonaws.com");
        map.Add("ap-northeast-1", "s3-website-ap-northeast-1.amazonaws.com");
        map.Add("ap-southeast-1", "s3-website-ap-southeast-1.amazonaws.com");
        map.Add("ap-southeast-2", "s3-website-ap-southeast-2.amazonaws.com");
        map.Add("ap-northeast-2", "s3-website.ap-northeast-2.amazonaws.com");
        map.Add("sa-east-1", "s3-website-sa-east-1.amazonaws.com");
        return map;
    }

    public override Dictionary<string, int> GetRegionCodeToSupportedSignatureMap()
    {
        var map = new Dictionary<string, int>();
        // Keys must match the other maps, because a region left out here has no signature entry
        // even though it has an endpoint.
        map.Add("us-east-1", 0);
        map.Add("us-west-1", 0);
        map.Add("us-west-2", 0);
        map.Add("eu-west-1", 0);
        map.Add("eu-central-1", 1);
        map.Add("ap-northeast-1", 0);
        map.Add("ap-southeast-1", 0);
        map.Add("ap-southeast-2", 0);
        map.Add("ap-northeast-2", 1);
        map.Add("sa-east-1", 0);
        return map;
    }
}
