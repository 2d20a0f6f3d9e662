/*
 * Declares the outcome enums of a license check and of a decryption step.
 */
using System.Security.Cryptography;
using System.Security;
using Ionic.Zip;

namespace ZALRAZO.License
{
	public enum LicenseCheck
	{
		Accepted,
		Rejected,
		Failed
	}

    public enum DecryptState
    {
        Passed,
        Failed,
        FailedExternalCheck
    }
}
