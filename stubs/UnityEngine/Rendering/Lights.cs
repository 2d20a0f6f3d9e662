// Stand-in for the Unity engine (UnityEngine): Light; it holds its settings and lights nothing.
namespace UnityEngine
{
	public enum LightmapBakeType
	{
		Realtime = 4,
		Baked = 2,
		Mixed = 1,
	}

	public struct LightBakingOutput
	{
		public bool isBaked;
		public LightmapBakeType lightmapBakeType;
	}

	public class Light : Behaviour
	{
		public LightBakingOutput bakingOutput { get; set; } = new LightBakingOutput { lightmapBakeType = LightmapBakeType.Realtime };
	}
}
