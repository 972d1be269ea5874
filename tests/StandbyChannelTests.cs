/*
 * Exercises the standby channel list of a simulated two-frame analyzer with MPSMU modules on slots
 * 1, 2 and 101. Each test gets its own Bench, a unique temporary profile folder and a freshly
 * reset StandbyChannelManager. This matters because the manager and Setup.GlobalContext are shared
 * static state that every test reaches through StandbyChannelManager.Control. Tests mark
 * assignments with Choose, drive the control or the definition, then check the simulated channels
 * or the reloaded list.
 */
using System;
using System.IO;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Functions;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;
using Instrument;
using Xunit;

namespace TelbeTo.Tests
{
	/// <summary>
	/// The standby list through StandbyChannelManager, on slots 1, 2 and 101, saved in a
	/// temporary profile folder.
	/// </summary>
	public sealed class StandbyChannelTests : IDisposable
	{
		public StandbyChannelTests()
		{
			// Slots 1 and 2 sit in the first frame and slot 101 in the second, which is why the
			// tests read slot 101 as Frames[1][1] and slot 2 as Frames[0][2].
			bench = Bench.Start(2, "1:MPSMU,2:MPSMU,101:MPSMU");
			Setup.GlobalContext = bench.Context;
			// A new GUID per instance keeps a list saved by one test from being read by another.
			folder = Path.Combine(Path.GetTempPath(), "standby-" + Guid.NewGuid().ToString("N"));
			PrivateProfile.Folder = folder;
			// Reset clears manager state left by an earlier test before this test touches Control.
			StandbyChannelManager.Reset();
		}

		public void Dispose()
		{
			StandbyChannelManager.Reset();
			bench.Dispose();
			// Terminate may have written the profile here, so the folder is removed recursively.
			if (Directory.Exists(folder)) Directory.Delete(folder, true);
		}

		[Fact]
		public void StandbyOnHoldsTheChosenSmusAtTheirBiasesAndStandbyOffReleasesThem()
		{
			StandbyChannelControl control = StandbyChannelManager.Control;
			StandbyChannelDefinition definition = control.Definition;
			Assert.Equal(new string[] { "SMU1", "SMU2", "SMU101" }, Names(definition));
			// SMU1 is held at 5 V with 0.01 A compliance and SMU101 forced to 1 mA with a 10 V
			// limit, while SMU2 stays unchosen.
			Choose(definition[0], StandbyChannelAssignment.OpMode.V, 5.0, 0.01);
			Choose(definition[2], StandbyChannelAssignment.OpMode.I, 0.001, 10.0);

			control.StandbyOn();

			Assert.Equal(StandbyStates.SmuOn, control.State);
			AssertChannel(bench.Analyzer.Frames[0][1], true, "VOLT", 5.0);
			AssertChannel(bench.Analyzer.Frames[1][1], true, "CURR", 0.001);
			// Slot 2 was not chosen, so StandbyOn must leave its output off.
			Assert.False(bench.Analyzer.Frames[0][2].Output);

			control.StandbyOff();

			Assert.Equal(StandbyStates.SmuOff, control.State);
			Assert.False(bench.Analyzer.Frames[0][1].Output);
			Assert.False(bench.Analyzer.Frames[1][1].Output);
		}

		[Fact]
		public void TerminateSavesTheListAndControlReloadsIt()
		{
			StandbyChannelDefinition definition = StandbyChannelManager.Control.Definition;
			Choose(definition[1], StandbyChannelAssignment.OpMode.I, -0.002, 20.0);
			// The asserts expect Move to wrap around: index 0 moved by -1 lands at 2 (SMU2,
			// SMU101, SMU1), then index 1 moved by 2 lands at 0, giving SMU101, SMU2, SMU1.
			Assert.Equal(2, definition.Move(definition[0], -1));
			Assert.Equal(0, definition.Move(definition[1], 2));

			// Terminate saves the list and the next Control read loads it again, so the asserts
			// below check what survived that round trip.
			StandbyChannelManager.Terminate();
			definition = StandbyChannelManager.Control.Definition;

			Assert.Equal(new string[] { "SMU101", "SMU2", "SMU1" }, Names(definition));
			// After the moves SMU2 is at index 1 and is the only entry marked for standby.
			Assert.True(definition[1].Standby && definition[1].CanStandby);
			Assert.Equal(StandbyChannelAssignment.OpMode.I, definition[1].Mode);
			Assert.Equal(-0.002, definition[1].Bias);
			Assert.Equal(20.0, definition[1].Compliance);
			Assert.False(definition[0].Standby || definition[2].Standby);
		}

		[Fact]
		public void TwoAssignmentsForOneSmuTurnNothingOn()
		{
			StandbyChannelControl control = StandbyChannelManager.Control;
			StandbyChannelDefinition definition = control.Definition;
			Choose(definition[0], StandbyChannelAssignment.OpMode.V, 1.0, 0.01);
			Choose(definition[1], StandbyChannelAssignment.OpMode.V, 2.0, 0.01);
			// Pointing the second assignment at SMU1's unit gives one SMU two assignments.
			definition[1].Unit = definition[0].Unit;

			Assert.Throws<DuplicateStandbyChannelAssignmentException>(delegate () { definition.Verify(); });
			// StandbyOn runs the same check and throws before any channel is switched, as the
			// asserts below confirm.
			Assert.Throws<DuplicateStandbyChannelAssignmentException>(delegate () { control.StandbyOn(); });

			Assert.Equal(StandbyStates.SmuOff, control.State);
			Assert.False(bench.Analyzer.Frames[0][1].Output);
			Assert.False(bench.Analyzer.Frames[0][2].Output);
		}

		private static void Choose(StandbyChannelAssignment assignment, StandbyChannelAssignment.OpMode mode, double bias, double compliance)
		{
			assignment.Standby = true;
			assignment.Mode = mode;
			assignment.Bias = bias;
			assignment.Compliance = compliance;
		}

		private static string[] Names(StandbyChannelDefinition definition)
		{
			string[] names = new string[definition.Count];
			for (int i = 0; i < names.Length; i++) names[i] = definition[i].Unit.Name;
			return names;
		}

		/// <summary>
		/// Level is compared exactly, so the bias set through Choose must reach the channel
		/// unchanged.
		/// </summary>
		private static void AssertChannel(SimChannel channel, bool output, string mode, double level)
		{
			Assert.Equal(output, channel.Output);
			Assert.Equal(mode, channel.Mode);
			Assert.Equal(level, channel.Level);
		}

		private readonly Bench bench;
		private readonly string folder;
	}
}
