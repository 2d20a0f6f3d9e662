using System.Collections.Generic;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Set of the buttons in one state (down, up, pressed...) for one frame.
	/// </summary>
	public class ButtonSet : HashSet<ButtonID>
	{
		public ButtonSet()
			: base(new ButtonIDComparer())
		{
		}

		public ButtonSet(IEnumerable<ButtonID> collection)
			: base(collection ?? new ButtonID[0], new ButtonIDComparer())
		{
		}

		public ButtonSet(IEnumerable<ButtonID> collection, IEqualityComparer<ButtonID> comparer)
			: base(collection ?? new ButtonID[0], comparer)
		{
		}

		public override string ToString()
		{
			return string.Format("[{0}]", string.Join(",", this));
		}
	}

	/// <summary>
	/// Time (Time.timeSinceLevelLoad) per button, e.g. when it went down.
	/// </summary>
	public class ButtonTimer : Dictionary<ButtonID, float>
	{
		public ButtonTimer()
			: base(new ButtonIDComparer())
		{
		}
	}

	/// <summary>
	/// Compares button ids by value without boxing.
	/// </summary>
	public class ButtonIDComparer : IEqualityComparer<ButtonID>
	{
		public bool Equals(ButtonID x, ButtonID y)
		{
			return x == y;
		}

		public int GetHashCode(ButtonID obj)
		{
			return (int)obj;
		}
	}
}
