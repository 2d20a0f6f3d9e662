namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// MonoBehaviour that inherit from IMonoFamilyData must Register Family Data when awake and unregister on destroy!
    /// </summary>
    public interface IMonoFamilyData: IGameObject
    {
        /// <summary>
        /// Hash used when registering and unregistering this object's family data.
        /// </summary>
        int familyDataHash { get; set; }
    }
}
