/*
 * Describes a user-configured single-region profile whose endpoint is set at runtime. It reports
 * no virtual-hosted addressing and a signature value of 0. Every map method returns a new
 * one-entry dictionary under the code "env".
 */
using System;
using System.Collections.Generic;
using evrivan_lib;

public class S3CompatibleProfile : StorageProvider
{
    /// <summary>
    /// This field is null until ApiEndpoint is assigned, and until then the maps hold a null
    /// endpoint.
    /// </summary>
    private string apiEndpoint;

    public override StorageType StorageType => StorageType.S3Compatible;

    public override string ApiEndpoint
    {
        get => apiEndpoint;
        set => apiEndpoint = value;
    }

    public override bool VirtualHostedPathStyleSupported => false;

    public override int SupportedSignatureVersion => 0;

    public override Dictionary<string, string> GetRegionCodeToNameMap()
    {
        var map = new Dictionary<string, string>();
        map.Add("env", "Environment");
        return map;
    }

    public override Dictionary<string, string> GetRegionCodeToApiEndpointMap()
    {
        var map = new Dictionary<string, string>();
        map.Add("env", ApiEndpoint);
        return map;
    }

    public override Dictionary<string, string> GetRegionCodeToWebsiteEndpointMap()
    {
        var map = new Dictionary<string, string>();
        // The website map reuses the API endpoint, so both change together when ApiEndpoint is
        // set.
        map.Add("env", ApiEndpoint);
        return map;
    }

    public override Dictionary<string, int> GetRegionCodeToSupportedSignatureMap()
    {
        var map = new Dictionary<string, int>();
        map.Add("env", 0);
        return map;
    }
}
