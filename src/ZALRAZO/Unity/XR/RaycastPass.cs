namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Which ray a user gives for a query. Unrestricted/Limited is the pointing ray (in the
	/// classic 2D mode the mouse ray), Collidable the ray from the hand itself. Devices ask for
	/// Grab (touch the hand: Collidable) and Click (point: Unrestricted); the other names are the
	/// callers' defaults and all mean the pointing ray.
	/// </summary>
	public enum RaycastPass
	{
		Unrestricted = 0,
		Limited = 1,
		Collidable = 2,

		Grab = Collidable,
		Click = Unrestricted,
		Both = Unrestricted,
		IgnoreNone = Unrestricted,
		Standard = Unrestricted,
		Select = Unrestricted,
		Actuator = Unrestricted,
		DefaultPass = Unrestricted,
		Logical = Unrestricted,
		Buttons = Unrestricted,
	}
}
