/*
 * Tracks how far one hand moves a held object, for logging. The first constructor snapshots the
 * hand's local position and grab time, Evaluate adds up movement in steps of more than 5 cm, and
 * Write and AppendToCSV export the figures. The reading constructor takes back guid, side,
 * distance, start time and elapsed time, in the order the ref Write overload writes them.
 */
using System;
using ZALRAZO.Unity.Serialization;
using ZALRAZO.Unity;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Snapping.Logs
{
	[Serializable]
	public class SnappingHandsData
	{
        internal const int __SIZE = 20;

		[Name("Main utilisée")]
		public Side side;

		[Name("Temps de début")]
		public float startTime = 0.0f;

		[Name("Trame de début")]
		public int startFrame = 0;

		[Name("Nom de l'objet")]
		public string objectName;

		[NonSerialized] public int guid;

		[Name("Distance parcourue")]
		public float movingDistance = 0.0f;

		[Name("Temps écoulé")]
		public float elapsedTime = 0.0f;

		[Name("Trames écoulés")]
		public float elapsedFrames = 0f;

		Vector3 _lastPosition;
		GameObject _hand;
		float _grabTime;
		int _grabFrame;

		public SnappingHandsData(Side side, GameObject hand, int snappingGUID, string objectName, float startTime, int startFrame)
		{
			this.objectName = objectName;
			this.side = side;
			this.guid = snappingGUID;
			this._hand = hand;
			this._lastPosition = hand.transform.localPosition; // Local position to avoid first teleportation distance bug
			this.elapsedTime = 0;
			this.elapsedFrames = 0;

			this.startTime = startTime;
			this.startFrame = startFrame;
			this._grabTime = Time.time;
			this._grabFrame = Time.frameCount;
		}

		// --------------------------------------------------------------------
		public SnappingHandsData(ref SerializationReader sr)
		{
			guid = sr.ReadInt32();
			side = (Side)sr.ReadInt32();
			movingDistance = sr.ReadSingle();
			startTime = sr.ReadSingle();
			elapsedTime = sr.ReadSingle();
		}

		public void Evaluate()
		{
			// Moves of 0.05 or less are measured against the last stored position, so small steps
			// count once they add up, e.g. three 2 cm steps add nothing, nothing, then 0.06;
			// elapsed time and frames update only on a counted move.
			float distMove = Vector3.Distance(_lastPosition, _hand.transform.localPosition);
			if (distMove > 50.0f/1000.0f)
			{
				movingDistance += distMove;
				_lastPosition = _hand.transform.localPosition;
				elapsedTime = (Time.time - _grabTime);
				elapsedFrames = (Time.frameCount - _grabFrame);
			}
		}

		public void Write(ref SerializationWriter sw)
		{
			sw.Write(guid);
			sw.Write((int)side);
			sw.Write(movingDistance);
			sw.Write(startTime);
			sw.Write(elapsedTime);
		}

		/// <summary>
		/// This overload also appends the start frame and elapsed frames, so it writes more than
		/// the reading constructor consumes.
		/// </summary>
		public void Write(SerializationWriter sw)
		{
			sw.Write(guid);
			sw.Write((int)side);
			sw.Write(movingDistance);
			sw.Write(startTime);
			sw.Write(elapsedTime);
			sw.Write(startFrame);
			sw.Write(elapsedFrames);
		}

		public string AppendToCSV()
		{
			return CSVParser.ParseObject(this);
		}
	}
}
