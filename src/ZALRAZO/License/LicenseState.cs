/*
 * License states; none and restricted alias Ok and Invalid.
 */
namespace ZALRAZO.License
{
	public enum LicenseState
	{
		Unknown = 0,
		Ok = 1,
		Invalid = 2,
		MissingData = 3,
		DistantQuery = 4,
		none = Ok,
		restricted = Invalid
	}
}
