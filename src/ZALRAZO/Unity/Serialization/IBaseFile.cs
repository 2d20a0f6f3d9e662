/*
 * Describes a file record with header, identifier, type strings, active flag and name, plus a
 * Serialize call taking a file name.
 */
using ZALRAZO.Unity.Serialization;

namespace ZALRAZO.Unity.Serialization
{
	public interface IBaseFile
	{
		SerializationHeader	header { get; set; }
		string				GUID { get; set; }
		string				type { get; set; }
		string				typeOfClass { get; set; }
		bool				active { get; set; }
		string				fileName { get; set; }

		void 				Serialize(string fileName);
	}
}
