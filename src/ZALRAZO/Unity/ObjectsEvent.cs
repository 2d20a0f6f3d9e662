namespace ZALRAZO.Unity
{
	/// <summary>
	/// Event with any number of arguments, e.g. the DDT probes' (probe, snapped node or null).
	/// </summary>
	public delegate void ObjectsEvent(params object[] objects);
}
