// The named strings of the storage library (the lost Resources.resx).
public static class Resources
{
	public static readonly string XMLNodeName_StorageType = "StorageType";
	public static readonly string XMLNodeName_AccessKey = "AccessKey";
	public static readonly string XMLNodeName_SecretKey = "SecretKey";
	public static readonly string XMLNodeName_APIEndpoint = "APIEndpoint";

	public static readonly string RepoType_AmazonS3 = "Amazon S3";
	public static readonly string RepoType_AmazonGovCloudWest = "Amazon S3 GovCloud (US West)";
	public static readonly string RepoType_CustomS3Compatible = "S3 Compatible Storage";
	public static readonly string RepoType_AmazonS3_IAMRole = "Amazon S3 (IAM Role)";
	public static readonly string RepoType_AmazonS3_China = "Amazon S3 China (Beijing)";

	public static readonly string msgUnableToWritePersistentApplicationInfoObject = "Unable to write the persistent application info object: ";
	public static readonly string msgUnableToDeletePersistentApplicationInfoObject = "Unable to delete the persistent application info object: ";
	public static readonly string msgUnableToReadPersistentApplicationInfoObject = "Unable to read the persistent application info object: ";
}
