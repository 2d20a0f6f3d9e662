/*
 * Lists the two formats a file can use, JSON or binary.
 */
namespace ZALRAZO.Unity.Serialization
{
	public enum				FileType
	{
		JSON,
		Binary,
	}
}
