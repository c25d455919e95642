/*
 * Lists storage backend kinds; Unknown is -1, the rest number 0 to 4.
 */
using Newtonsoft.Json;

namespace evrivan_lib {
    public enum StorageType {
        Unknown = -1,
        AmazonS3 = 0,
        S3Compatible = 1,
        AmazonChina = 2,
        AmazonGovCloud = 3,
        AmazonS3ViaIAMRole = 4
    }
}
