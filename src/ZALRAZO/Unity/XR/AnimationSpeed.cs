/*
 * Three-step speed choice: slower, normal or faster, with no rates attached.
 */
namespace ZALRAZO.Unity.XR {
  public enum AnimationSpeed { Slower, Normal, Faster }
}
