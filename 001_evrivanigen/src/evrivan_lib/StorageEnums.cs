/*
 * Enumerations for signature versions, account kinds and storage classes, each with a member for
 * an unknown value.
 */
namespace evrivan_lib {
	public enum SignatureVersion {

		Unknown = -1,
		V2 = 2,
		V4 = 4,

	}
	public enum AccountType {
		Unknown = -1,
		AmazonS3                           = 0,
		S3Compatible                       = 1,
		AmazonChina                        = 2,
		AmazonGovCloud                     = 3,
		AmazonS3ViaIAMRole                 = 4,
		AmazonS3ViaEnvironmentVariables    = 5,
		AmazonS3ViaConfigFile              = 6,
		AmazonGovCloudFips                 = 33,
	}
	public enum StorageClass {
		STANDARD,
		STANDARD_IA,
		ONEZONE_IA,
		REDUCED_REDUNDANCY,

		/// <summary>
		/// Implicitly numbered, so UNKNOWN is 4, not the -1 the other enums use.
		/// </summary>
		UNKNOWN,
	}

}
