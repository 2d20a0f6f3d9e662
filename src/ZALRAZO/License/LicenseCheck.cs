/*
 * License check results; VALID and INVALID alias Accepted and Rejected.
 */
namespace ZALRAZO.License
{
	public enum LicenseCheck
	{
		Accepted = 0,
		Rejected = 1,
		Failed = 2,
		VALID = Accepted,
		INVALID = Rejected
	}
}
