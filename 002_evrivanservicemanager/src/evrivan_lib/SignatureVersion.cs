/*
 * Signature versions whose values equal their version numbers; Unknown is -1.
 */
namespace evrivan_lib
{
	public enum SignatureVersion
	{
		V2 = 2,
		V4 = 4,
		Unknown = -1,
	}
}
