namespace ZALRAZO.Unity
{
    /// <summary>
    /// Plain callbacks used as fields and events across the framework.
    /// </summary>
    public delegate void EmptyEvent();

    public delegate string EmptyStringEvent();

    public delegate void BoolEvent(bool value);

    public delegate void IntEvent(int value);

    public delegate void StringEvent(string value);

    public delegate void ObjectEvent(object value);

    public delegate void BoolObjectEvent(object sender, bool value);
}
