/*
 * Tests MultiChannelIvSweepSetupFunction on one simulated frame with SMU1 and SMU2. SMU2 is added
 * as a second range setup, so both units step through the same number of samples. The tests cover
 * the values and data names of a joint sweep, an abort between secondary steps, and the rejection
 * of a pulsed sweep whose power exceeds what its width allows. Rows come through Bench sinks,
 * which add a final null row.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Functions;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;
using Agilent.B1500.ObjectModels;
using Xunit;

namespace TelbeTo.Tests
{
	public class MultiChannelIvSweepTests
	{
		[Fact]
		public void Smu1AndSmu2SweepTogether()
		{
			using (Bench bench = Bench.Start(1, "1:MPSMU,2:MPSMU"))
			{
				MultiChannelIvSweepSetupFunction f = new MultiChannelIvSweepSetupFunction(bench.Context);
				// Five samples from 0 split SMU1's 1 V into 0.25 V steps and SMU2's 2 V into 0.5 V
				// steps.
				f.Sweep.Primary.SampleCount = 5;
				f.Sweep.Primary.Sequence[0].Sweep.Stop.Value = 1;
				SmuIvSweepRangeSetup smu2 = new SmuIvSweepRangeSetup(bench.Context, new SmuDescriptor("SMU2"));
				smu2.Sweep.Stop.Value = 2;
				f.Sweep.Primary.Sequence.Add(smu2);
				List<double[]> rows = Bench.Sink(f);

				Assert.True(f.Invoke());
				// Five samples plus the closing null row.
				Assert.Equal(6, rows.Count);
				Assert.Null(rows[5]);
				for (int k = 0; k < 5; k++)
				{
					Assert.Equal(k * 0.25, rows[k][0], 12);
					// Currents are one thousandth of each voltage, e.g. 0.25 V gives 0.25 mA.
					Assert.Equal(k * 0.25 / 1000.0, rows[k][1], 12);
					Assert.Equal(k * 0.5, rows[k][2], 12);
					Assert.Equal(k * 0.5 / 1000.0, rows[k][3], 12);
				}
				DatumDescriptorSet data = f.GetData();
				// SMU2's V2 and I2 follow SMU1's V1 and I1.
				Assert.Equal("V2", data[2].Name);
				Assert.Equal("I2", data[3].Name);
			}
		}

		[Fact]
		public void AbortStopsTheSecondarySteps()
		{
			using (Bench bench = Bench.Start(1, "1:MPSMU,2:MPSMU"))
			{
				MultiChannelIvSweepSetupFunction f = new MultiChannelIvSweepSetupFunction(bench.Context);
				f.Sweep.Primary.SampleCount = 2;
				f.Sweep.Secondary.Effective = SecondaryIvSweepSetup.SetupSwitch.V;
				f.Sweep.Secondary.Sweep.Count = 3;
				f.Timing.Step.Value = 0.5;
				// The abort comes 100 ms after the first row, inside the 0.5 s step time.
				Thread abort = Bench.AbortAfterFirstRow(f);   // while the second point is awaited

				f.Invoke();
				abort.Join();
				// SMU1 started only one run; the second and third secondary steps never began.
				Assert.Equal(1, bench.Analyzer.Frames[0][1].Runs);
			}
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void PulsedSweepWiderThanItsPowerAllowsThrowsByTheSourceMode(bool current)
		{
			using (Bench bench = Bench.Start(1, "1:MPSMU,2:MPSMU"))
			{
				MultiChannelIvSweepSetupFunction f = new MultiChannelIvSweepSetupFunction(bench.Context);
				SmuIvSweepRangeSetup smu1 = f.Sweep.Primary.Sequence[0];
				// 5 W or more: 0.1 A at 100 V, or 50 V at 0.1 A; a 10 ms period allows 0.25 ms.
				smu1.Effective = current ? SmuIvSweepRangeSetup.SetupSwitch.Enabled : SmuIvSweepRangeSetup.SetupSwitch.V;
				smu1.Sweep.Stop.Value = current ? 0.1 : 50;
				smu1.Sweep.Compliance.Value = current ? 100 : 0.1;
				smu1.Sweep.MultiChannelPulsed = true;
				SmuIvPulseChannelSetup pulse = new SmuIvPulseChannelSetup(bench.Context, new SmuDescriptor("SMU1"));
				pulse.Effective = current ? SmuIvPulseChannelSetup.SetupSwitch.I : SmuIvPulseChannelSetup.SetupSwitch.V;
				// The 1 ms pulse is four times the 0.25 ms allowed.
				pulse.Pulse.Duration.Value = 1e-3;
				f.Pulse.Sequence.Add(pulse);
				List<double[]> rows = Bench.Sink(f);

				SmuPulseWidthOutOfRangeException e = Assert.ThrowsAny<SmuPulseWidthOutOfRangeException>(() => f.Invoke());
				Assert.IsType(current ? typeof(SmuIPulseWidthOutOfRangeException) : typeof(SmuVPulseWidthOutOfRangeException), e);
				// The allowed width is 2.5% of the period: 0.025 × 10 ms = 0.25 ms.
				Assert.Equal(0.025 * f.Pulse.Period.Value, e.Max, 12);
				// Nothing ran on SMU1, and the sinker got only the null end row.
				Assert.Equal(0, bench.Analyzer.Frames[0][1].Runs);
				Assert.Null(Assert.Single(rows));
			}
		}
	}
}
