using System.Linq;
using Xunit;

namespace ZALRAZO.Tests.XR
{
	/// <summary>
	/// Host.exe started as a user starts the application.
	/// </summary>
	public class HostTests
	{
		[Fact]
		public void TheClassicUserWalksOnTheInputThenTheRefusedLicenceLocksNavigation()
		{
			// Forward for 1 s (2 m at the default speed); after the licence panel opened (the first
			// check runs 5 s after the start), forward again for 1 s: no move.
			var lines = World.RunHost("10 axis [XR]Vertical 1   # walk\n60 axis [XR]Vertical 0\n300 axis [XR]Vertical 1\n350 axis [XR]Vertical 0\n",
				"--user", "Classic", "--frames", "360");

			Assert.Contains("Summary: frames 360, active user ClassicUser, feet at (0.00, 0.00, 2.00), facing 0°, licence Invalid, panels open 1", lines);
			// The online activation ran the licence program, not a request to the licence server.
			Assert.DoesNotContain(lines, l => l.Contains("WebException"));
		}

		[Fact]
		public void EscapeQuitsTheApplication()
		{
			var lines = World.RunHost("5 key Escape down\n6 key Escape up\n", "--user", "Classic");

			Assert.Contains(lines, l => l.StartsWith("Summary: frames ") && l.EndsWith(", quit by the user"));
			Assert.True(int.Parse(lines.Single(l => l.StartsWith("Summary")).Split(' ')[2].TrimEnd(',')) < 10);
		}
	}
}
