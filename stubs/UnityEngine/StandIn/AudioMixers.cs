// Stand-in for the Unity engine's mixer assets (not a Unity API): the host and the tests make the mixer a scene
// refers to, with the groups and snapshots its asset holds.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine.StandIn
{
	public static class AudioMixers
	{
		// groupPaths as in the mixer window ("Master", "Master/SFX"...); a group is named after its path's last part.
		public static AudioMixer Create(string name, IEnumerable<string> groupPaths, IEnumerable<string> snapshotNames)
		{
			AudioMixer mixer = new AudioMixer { name = name, m_IsAsset = true };
			foreach (string path in groupPaths)
				mixer.m_Groups.Add(new AudioMixerGroup { name = path.Substring(path.LastIndexOf('/') + 1), m_Path = path, m_IsAsset = true });
			foreach (string snapshot in snapshotNames)
				mixer.m_Snapshots.Add(new AudioMixerSnapshot { name = snapshot, m_IsAsset = true });
			return mixer;
		}
	}
}
