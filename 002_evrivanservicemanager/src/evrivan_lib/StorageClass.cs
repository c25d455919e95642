/*
 * Storage classes numbered 0 to 3, with UNKNOWN as 4.
 */
namespace evrivan_lib
{
	public enum StorageClass
	{
		STANDARD = 0,
		STANDARD_IA = 1,
		ONEZONE_IA = 2,
		REDUCED_REDUNDANCY = 3,
		UNKNOWN = 4
	}
}
