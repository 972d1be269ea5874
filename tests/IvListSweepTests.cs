/*
 * Tests IvListSweepSetupFunction on one simulated frame with SMU1 and SMU2 (channels 1 and 2 of
 * frame 0). SetList writes the values SMU1 puts out into column 0 of the sweep's sources. The
 * tests check the output order, the rejection of a pulse too wide for its power, and an abort
 * between secondary steps. Rows come through Bench sinks, which copy each row and record null when
 * the data ends.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Agilent.B1500.DataModels;
using Agilent.B1500.Details;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Functions;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;
using Agilent.B1500.ObjectModels;
using Xunit;

namespace TelbeTo.Tests
{
	public class IvListSweepTests
	{
		[Fact]
		public void ListSweepPutsOutTheValuesInListOrder()
		{
			using (Bench bench = Bench.Start(1, "1:MPSMU,2:MPSMU"))
			{
				IvListSweepSetupFunction f = new IvListSweepSetupFunction(bench.Context);
				double[] list = { 0, 0.5, 2, 1 };
				// SetList sets the depth before copying, so the column holds exactly these four
				// values.
				SetList(f.Sweep.Primary.Sequence[0], list);
				List<double[]> rows = Bench.Sink(f);

				Assert.True(f.Invoke());
				// Four points plus the null row that marks the end of the data.
				Assert.Equal(5, rows.Count);
				Assert.Null(rows[4]);
				for (int k = 0; k < 4; k++)
				{
					Assert.Equal(list[k], rows[k][0], 12);
					// The simulated load makes the current one thousandth of the voltage, e.g. 2 V
					// gives 0.002 A at k = 2.
					Assert.Equal(list[k] / 1000.0, rows[k][1], 12);
				}
				// The output mode is read back from the simulated channel 1 of frame 0, which is
				// SMU1.
				Assert.Equal("LIST", bench.Analyzer.Frames[0][1].SourceMode);
			}
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void PulseWiderThanThePowerAllowsThrowsByTheSourceMode(bool current)
		{
			using (Bench bench = Bench.Start(1, "1:MPSMU,2:MPSMU"))
			{
				IvListSweepSetupFunction f = new IvListSweepSetupFunction(bench.Context);
				SmuIvListSweepSetup smu1 = f.Sweep.Primary.Sequence[0];
				// 5 W: 50 V at 0.1 A, or 50 mA at 100 V; a 10 ms period allows 0.25 ms.
				smu1.Effective = current ? SmuIvListSweepSetup.SetupSwitch.Compound : SmuIvListSweepSetup.SetupSwitch.V;
				SetList(smu1, current ? new double[] { 0, 0.05 } : new double[] { 0, 50 });
				smu1.Sweep.Compliance.Value = current ? 100 : 0.1;
				smu1.Sweep.PulseSourced = true;
				// The 1 ms pulse on SMU1 is four times the 0.25 ms the power allows.
				SmuIvPulseChannelSetup pulse = new SmuIvPulseChannelSetup(bench.Context, new SmuDescriptor("SMU1"));
				pulse.Effective = current ? SmuIvPulseChannelSetup.SetupSwitch.I : SmuIvPulseChannelSetup.SetupSwitch.V;
				pulse.Pulse.Duration.Value = 1e-3;
				f.Pulse.Sequence.Add(pulse);

				// ThrowsAny accepts any SetupException subtype; the next line checks which one.
				SetupException e = Assert.ThrowsAny<SetupException>(() => f.Invoke());
				Assert.IsType(current ? typeof(SmuIPulseWidthOutOfRangeException) : typeof(SmuVPulseWidthOutOfRangeException), e);
				// No run on SMU1 shows the width is rejected before the channel starts.
				Assert.Equal(0, bench.Analyzer.Frames[0][1].Runs);
			}
		}

		[Fact]
		public void AbortStopsTheSecondarySteps()
		{
			using (Bench bench = Bench.Start(1, "1:MPSMU,2:MPSMU"))
			{
				IvListSweepSetupFunction f = new IvListSweepSetupFunction(bench.Context);
				SetList(f.Sweep.Primary.Sequence[0], new double[] { 0, 1 });
				f.Sweep.Secondary.Effective = SecondaryIvListSweepSetup.SetupSwitch.V;
				// Three secondary steps with a 0.5 s step time, so the abort, 100 ms after the
				// first row, lands while the second point is awaited.
				f.Sweep.Secondary.Sweep.Sources.Depth = 3;
				f.Timing.Step.Value = 0.5;
				Thread abort = Bench.AbortAfterFirstRow(f);   // while the second point is awaited

				f.Invoke();
				// Joining makes sure Abort has been called before the run count is read.
				abort.Join();
				// Only the first secondary step started a run on SMU1.
				Assert.Equal(1, bench.Analyzer.Frames[0][1].Runs);
			}
		}

		private static void SetList(SmuIvListSweepSetup sweep, double[] list)
		{
			sweep.Sweep.Sources.Depth = list.Length;
			list.CopyTo(sweep.Sweep.Sources[0], 0);
		}
	}
}
