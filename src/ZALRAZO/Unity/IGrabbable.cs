namespace ZALRAZO.Unity
{
    /// <summary>
    /// An object that a hand may take; grabbable false keeps it where it is.
    /// </summary>
    public interface IGrabbable
    {
    }
}
