using System;

namespace evrivan_lib
{
	public enum AccountType
	{
		Unknown = -1, // Unknown

		AmazonS3 = 0, // Amazon S3			
		S3Compatible = 1,  // S3 Compatible Service Provider
		AmazonChina = 2, // Amazon S3 (China)
		AmazonGovCloud = 3, // Amazon S3 (GovCloud)
		/// <summary>
		/// 33 sits outside the 0 to 6 run, so numeric order differs from declaration order.
		/// </summary>
		AmazonGovCloudFips = 33, // Amazon S3 (GovCloud-Fips)
		AmazonS3ViaIAMRole = 4, // Amazon S3 (IAM Role)
		AmazonS3ViaEnvironmentVariables = 5, // Amazon S3 (Environment Variables)
		AmazonS3ViaConfigFile = 6, // Amazon S3 (Config File)
	}
}
