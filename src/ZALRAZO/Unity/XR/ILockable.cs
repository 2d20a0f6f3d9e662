/*
 * Reports a locked flag and offers calls to lock and unlock.
 */
namespace ZALRAZO.Unity.XR
{
	public interface ILockable
	{
		bool locked { get; }
		void Lock ();
		void Unlock ();
	}
}
