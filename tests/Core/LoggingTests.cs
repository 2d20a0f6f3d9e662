#define LOG_INFO
#define LOG_WARNING
#define LOG_ERROR
using System;
using System.Linq;
using Xunit;
using ZALRAZO.Unity.Log;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;

namespace ZALRAZO.Tests.Core
{
	/// <summary>
	/// Part 013's logging: the ILogging the framework hands out creates loggers by type name,
	/// one per channel; UnityLogger writes to the console; UnityLoggerControl mutes channels at
	/// start. (This file is built with LOG_INFO, LOG_WARNING and LOG_ERROR, as a caller that wants
	/// UnityLogger's conditional methods is.)
	/// </summary>
	public class LoggingTests
	{
		[Fact]
		public void TheFrameworksLoggingGivesOneUnityLoggerPerChannelWritingToTheConsole()
		{
			Loop.Fresh();
			ILogging logging = Implementator.Get<ILogging>();
			ILogger logger = logging.Get("UnityLogger", "CORE_TESTS");
			UnityLogger unity = Assert.IsType<UnityLogger>(logger);

			Assert.IsType<Logging>(logging);
			Assert.Same(logger, logging.Get("UnityLogger", "CORE_TESTS"));
			Assert.Same(logger, logging.Get("CORE_TESTS"));
			Assert.Equal("CORE_TESTS", unity.name);
			string console = Loop.Console(() =>
			{
				unity.Info("{0} crates", 3);
				unity.indentLevel = 2;
				unity.Warn("belt {0}", "slow");
				unity.Error("motor {0}", "stopped");
				logger.Exception(new InvalidOperationException("jammed"), "belt {0}", 2);
			});

			Assert.Equal(new[]
			{
				"[CORE_TESTS] 3 crates",
				"Warning: [CORE_TESTS] [WARNING]    belt slow",
				"Error: [CORE_TESTS] [ERROR]    motor stopped",
				"Error: [CORE_TESTS] [EXCEPTION]    belt 2",
				"Exception: System.InvalidOperationException: jammed",
			}, console.Split(new[] { System.Environment.NewLine }, StringSplitOptions.None).Where(l => l.Contains("CORE_TESTS") || l.Contains("jammed")));
		}

		[Fact]
		public void ADisabledLoggerWritesNothingAndTheStartMutesTheFrameworksChannels()
		{
			Loop.Fresh();
			ILogging logging = Implementator.Get<ILogging>();
			ILogger quiet = logging.Get("UnityLogger", "CORE_TESTS_QUIET");
			quiet.enabled = false;

			string console = Loop.Console(() =>
			{
				quiet.Exception(new Exception("x"), "hidden");
				logging.Get("UnityLogger", "LICENSE").Exception(new Exception("y"), "hidden");
			});

			Assert.DoesNotContain("hidden", console);
			Assert.False(logging.Get("UnityLogger", "PLAYMODE").enabled);
			Assert.False(logging.Get("UnityLogger", "LOGIC").enabled);
			Assert.True(logging.Get("UnityLogger", "CORE_TESTS_LOUD").enabled);
		}
	}
}
