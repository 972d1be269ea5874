/*
 * Tests IvSweepSetupFunction on one simulated frame with SMU1 and SMU2. The tests check the sweep
 * points and the data names, and that secondary steps repeat the primary sweep. They also cover an
 * abort between secondary steps, a pulse wider than its period, and data that no setup measures.
 * Bench.Sink collects each row and a final null. The simulated load makes each current one
 * thousandth of its voltage.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Functions;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;
using Xunit;

namespace TelbeTo.Tests
{
	public class IvSweepTests
	{
		[Fact]
		public void SweepsSmu1WithSmu2Biased()
		{
			using (Bench bench = Bench.Start(1, "1:MPSMU,2:MPSMU"))
			{
				IvSweepSetupFunction f = new IvSweepSetupFunction(bench.Context);
				PrimaryIvSweepSetup primary = f.Sweep.Primary;
				primary.Unit = new SmuDescriptor("SMU1");
				primary.Effective = PrimaryIvSweepSetup.SetupSwitch.V;
				primary.Sweep.Start.Value = 0;
				primary.Sweep.Stop.Value = 1;
				// From 0 to 1 V in 11 points the step is 0.1 V, so row k holds k × 0.1 V.
				primary.Sweep.Points = 11;
				primary.Sweep.Compliance.Value = 0.1;
				f.Bias.Sequence.Add(new SmuIvBiasSetup(bench.Context, new SmuDescriptor("SMU2")));
				List<double[]> rows = Bench.Sink(f);

				Assert.True(f.Invoke());
				// Eleven points plus the closing null row.
				Assert.Equal(12, rows.Count);
				Assert.Null(rows[11]);
				for (int k = 0; k < 11; k++)
				{
					Assert.Equal(k * 0.1, rows[k][0], 12);
					Assert.Equal(k * 0.1 / 1000.0, rows[k][1], 12);
				}
				DatumDescriptorSet data = f.GetData();
				// Only SMU1's V1 and I1 are data; the biased SMU2 adds none.
				Assert.Equal(2, data.Count);
				Assert.Equal("V1", data[0].Name);
				Assert.Equal("I1", data[1].Name);
				// Frame 0 channel 2 is SMU2, whose bias ran once.
				Assert.Equal(1, bench.Analyzer.Frames[0][2].Runs);
			}
		}

		[Fact]
		public void SecondaryStepsRepeatTheSweep()
		{
			using (Bench bench = Bench.Start(1, "1:MPSMU,2:MPSMU"))
			{
				IvSweepSetupFunction f = new IvSweepSetupFunction(bench.Context);
				f.Sweep.Secondary.Effective = SecondaryIvSweepSetup.SetupSwitch.V;
				f.Sweep.Secondary.Sweep.Count = 3;
				List<double[]> rows = Bench.Sink(f);

				Assert.True(f.Invoke());
				// Three secondary steps of 11 points give 33 rows, plus the closing null.
				Assert.Equal(34, rows.Count);
				Assert.Null(rows[33]);
				// Row 32 is the last point of the third step, at the 1 V stop.
				Assert.Equal(1.0, rows[32][0], 12);
				Assert.Equal(3, f.Var2Count);
			}
		}

		[Fact]
		public void AbortStopsTheSecondarySteps()
		{
			using (Bench bench = Bench.Start(1, "1:MPSMU,2:MPSMU"))
			{
				IvSweepSetupFunction f = new IvSweepSetupFunction(bench.Context);
				f.Sweep.Secondary.Effective = SecondaryIvSweepSetup.SetupSwitch.V;
				f.Sweep.Secondary.Sweep.Count = 3;
				f.Timing.Step.Value = 0.5;
				// The abort comes 100 ms after the first row, inside the 0.5 s step time, so the
				// second point is never measured.
				Thread abort = Bench.AbortAfterFirstRow(f);   // while the second point is awaited

				f.Invoke();
				abort.Join();
				// Only one run started on SMU1; the later secondary steps never began.
				Assert.Equal(1, bench.Analyzer.Frames[0][1].Runs);
			}
		}

		[Fact]
		public void PulseWiderThanAllowedThrowsBeforeAnySweep()
		{
			using (Bench bench = Bench.Start(1, "1:MPSMU,2:MPSMU"))
			{
				IvSweepSetupFunction f = new IvSweepSetupFunction(bench.Context);
				f.Sweep.Primary.Sweep.PrimaryPulsed = true;
				// A pulse twice as wide as its period is rejected; the exception's Max is the
				// period itself.
				f.Pulse.Pulse.Duration.Value = 2 * f.Pulse.Pulse.Period.Value;
				List<double[]> rows = Bench.Sink(f);

				SmuPulseWidthOutOfRangeException e = Assert.Throws<SmuPulseWidthOutOfRangeException>(() => f.Invoke());
				Assert.Equal(f.Pulse.Pulse.Period.Value, e.Max);
				Assert.Equal(0, bench.Analyzer.Frames[0][1].Runs);
				// Even though Invoke throws, the sinker still gets exactly one row: the null that
				// ends the data.
				Assert.Null(Assert.Single(rows));
			}
		}

		[Fact]
		public void DatumThatNoSetupMeasuresIsNaN()
		{
			using (Bench bench = Bench.Start(1, "1:MPSMU,2:MPSMU"))
			{
				IvSweepSetupFunction f = new IvSweepSetupFunction(bench.Context);
				DatumDescriptorSet selection = new DatumDescriptorSet();
				selection.Add(new DatumDescriptor("I3"));
				selection.Add(new DatumDescriptor("V1"));
				// No I3 is measured, as the frame has only SMU1 and SMU2.
				f.SelectData(selection);
				List<double[]> rows = Bench.Sink(f);

				Assert.True(f.Invoke());
				// The data order is not the selection order: V1 comes first even though I3 was
				// selected first.
				Assert.Equal("I3", f.GetData()[1].Name);
				// Row 10 is the last point, V1 at 1 V.
				Assert.Equal(1.0, rows[10][0], 12);
				// The unmeasured I3 column is NaN.
				Assert.True(double.IsNaN(rows[10][1]));

				// With nothing measurable selected the run still ends after the sweep's points.
				selection = new DatumDescriptorSet();
				selection.Add(new DatumDescriptor("I3"));
				f.SelectData(selection);
				rows.Clear();
				Assert.True(f.Invoke());
				// Eleven points and the null row, even though every column is NaN.
				Assert.Equal(12, rows.Count);
				Assert.True(double.IsNaN(rows[10][0]));
			}
		}
	}
}
