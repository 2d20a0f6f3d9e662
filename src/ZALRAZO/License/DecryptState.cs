/*
 * Three possible outcomes of a decryption, one for external-check failure.
 */
namespace ZALRAZO.License
{
	public enum DecryptState
	{
		Passed = 0,
		Failed = 1,
		FailedExternalCheck = 2
	}
}
