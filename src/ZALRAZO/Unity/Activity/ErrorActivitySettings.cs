/*
 * Holds the anomaly activity's settings and converts them between two formats: versioned binary
 * serialization through SerializationReader and SerializationWriter, and JSON under the settings
 * object. Selected anomalies are never stored in full. Each one is written as a version plus the
 * hash code of its ErrorData. On reading, it is resolved by searching ErrorElementsManager's
 * current data for an element with the same hash and copying that element's data. Reading
 * therefore needs a populated manager instance whose data hashes the same way as when the file was
 * written.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using ZALRAZO.Unity.Serialization;
using ZALRAZO.Utils.IO;

using ZALRAZO.Utils.JSON;


namespace ZALRAZO.Unity.Activity
{
	[Serializable]
	public class ErrorActivitySettings : ActivitySettingsBase, ISerializable
	{
		public const string FORMATTED_NAME = "Recherche d'anomalies";

		/// <summary>
		/// Binary format version written by GetObjectData; the reader uses the stored value to
		/// decide which trailing fields exist.
		/// </summary>
		private const int __VERSION = 4;

		public bool isRandom = false;
		public int randomQuantity = 5;

		public List<ErrorData> selectedElements = new List<ErrorData>();

		public bool useHelp = false;

		public bool canBeSelectedByTheUser = false;

		public bool useClickDelay = false;

		public ErrorActivitySettings() : base() { }

		/// <summary>
		/// Reads fields in exactly the order GetObjectData writes them. Data with a version below 3
		/// lacks canBeSelectedByTheUser, which then keeps false, and useClickDelay is read only
		/// when the version is 4.
		/// </summary>
		public ErrorActivitySettings(SerializationInfo info, StreamingContext context) : base()
		{
			SerializationReader sr = ReadBase(info, context);

			int version = sr.ReadInt32();

			isRandom = sr.ReadBoolean();
			randomQuantity = sr.ReadInt32();
			useHelp = sr.ReadBoolean();
			selectedElements = sr.ReadErrorDataList();
			if (version >= 3)
			{
				canBeSelectedByTheUser = sr.ReadBoolean();
			}
			if (version == 4)
			{
				useClickDelay = sr.ReadBoolean();
			}


		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			type = ErrorActivity.TYPE;
			SerializationWriter sw = WriteBase(info, context);

			sw.Write(__VERSION);

			sw.Write(isRandom);
			sw.Write(randomQuantity);
			sw.Write(useHelp);
			sw.Write(selectedElements);
			sw.Write(canBeSelectedByTheUser);
			sw.Write(useClickDelay);

			sw.AddToInfo(info);
		}

		public override JSONNode ReadJSON(string fileName)
		{
			JSONNode root = base.ReadJSON(fileName);
			JSONNode settings = root["settings"].AsObject;
			int version = settings["settingsVersion"].AsInt;
			isRandom = settings["isRandom"].AsBool;
			// randomQuantity passes its current value as the fallback, while the flags go through
			// AsBool.
			randomQuantity = settings["randomQuantity"].GetInt(randomQuantity);
			useHelp = settings["useHelp"].AsBool;
			canBeSelectedByTheUser = settings["canBeSelectedByTheUser"].AsBool;
			useClickDelay = settings["useClickDelay"].AsBool;
			JSONNode selected = settings["selectedElements"].AsArray;
			selectedElements = new List<ErrorData>(selected.count);
			for (int i = 0; i < selected.count; ++i)
			{
				JSONNode currentSelected = selected[i].AsObject;
				ErrorData trueError = new ErrorData();

				// Each entry's hash is matched against the manager's data; when nothing matches,
				// the default-constructed ErrorData is still added.
				int currentSelectedVersion = currentSelected["version"].AsInt;
				int hash = currentSelected["hash"].AsInt;
				for (int j = 0; j < ErrorElementsManager.instance.dataCount; ++j)
				{
					if (ErrorElementsManager.instance.data[j].errorData.GetHashCode() == hash)
					{
						trueError.CopyFrom(ErrorElementsManager.instance.data[j].errorData);
						break;
					}
				}

				selectedElements.Add(trueError);
			}

			return root;
		}

		public override JSONNode WriteJSON(string fileName)
		{
			JSONNode root = base.WriteJSON(fileName);
			JSONNode settings = root["settings"].AsObject;
			settings["settingsVersion"].AsInt = __VERSION;
			settings["isRandom"].AsBool = isRandom;
			settings["randomQuantity"].AsInt = randomQuantity;
			settings["useHelp"].AsBool = useHelp;
			settings["canBeSelectedByTheUser"].AsBool = canBeSelectedByTheUser;
			settings["useClickDelay"].AsBool = useClickDelay;

			JSONNode selected = settings["selectedElements"].AsArray;
			for (int i = 0; i < selectedElements.Count; ++i)
			{
				// Each selection becomes an object keyed by its name, holding the ErrorData
				// version and the hash.
				JSONNode currentSelected = selected[selectedElements[i].name].AsObject;
				currentSelected["version"].AsInt = ErrorData.__VERSION;
				currentSelected["hash"].AsInt = selectedElements[i].GetHashCode();
			}

			return root;
		}
	}

	public static class ErrorDataExtension
	{
		/// <summary>
		/// A negative count yields null. Entries whose hash cannot be resolved are dropped, so the
		/// list can be shorter than the stored count. The stream stays aligned because
		/// ReadErrorData consumes both ints of every entry, even when nothing matches.
		/// </summary>
		public static List<ErrorData> ReadErrorDataList(this SerializationReader sr)
		{
			int length = sr.ReadInt32();
			if (length < 0)
			{
				return null;
			}
			List<ErrorData> selectedErrors = new List<ErrorData>(length);
			for (int i = 0; i < length; i++)
			{
				ErrorData currenError = null;
				if (sr.ReadErrorData(out currenError))
				{
					selectedErrors.Add(currenError);
				}
			}

			return selectedErrors;
		}

		/// <summary>
		/// Consumes the version and the hash, then copies the first manager element with that hash.
		/// It returns false with error null when there is no manager or no element matches.
		/// </summary>
		public static bool ReadErrorData(this SerializationReader sr, out ErrorData error)
		{
			bool found = false;
			error = null;

			int version = sr.ReadInt32();
			int hash = sr.ReadInt32();

			if (ErrorElementsManager.instance != null)
			{
				for (int i = 0; i < ErrorElementsManager.instance.dataCount; ++i)
				{
					if (ErrorElementsManager.instance.data[i].errorData.GetHashCode() == hash)
					{
						error = new ErrorData();
						error.CopyFrom(ErrorElementsManager.instance.data[i].errorData);
						found = true;
						break;
					}
				}
			}

			return found;
		}

		public static void Write(this SerializationWriter sw, List<ErrorData> errorDatas)
		{
			sw.Write(errorDatas.Count);
			for (int i = 0; i < errorDatas.Count; i++)
			{
				sw.Write(errorDatas[i]);
			}
		}

		/// <summary>
		/// Writes exactly two ints per entry, matching the two reads in ReadErrorData.
		/// </summary>
		public static void Write(this SerializationWriter sw, ErrorData errorData)
		{
			// Version 1
			sw.Write(ErrorData.__VERSION);
			sw.Write(errorData.GetHashCode());
		}
	}
}
