/// <summary>
/// Bucket listing data class for serialization
/// </summary>
public class BucketListing
{
    public string Name;
    public string Prefix;
    public string Marker;
    public int MaxKeys;
    public string NextMarker;
    public bool IsTruncated;
    /// <summary>
    /// Empty by default, so callers can iterate without a null check.
    /// </summary>
    public S3Object[] Contents = new S3Object[0];

    public BucketListing()
    {
    }
}
