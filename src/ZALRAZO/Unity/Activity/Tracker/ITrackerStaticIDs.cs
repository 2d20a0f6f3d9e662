namespace ZALRAZO.Unity.Activity.Tracker
{
    /// <summary>
    /// Marks a class whose public static readonly strings are the IDs of tracker steps. A step's
    /// id is "ClassName, FieldName"; the sequence maps it to the field's value.
    /// </summary>
    public interface ITrackerStaticIDs
    {
    }
}
