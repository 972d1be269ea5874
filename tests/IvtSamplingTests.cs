/*
 * Tests IvtSamplingSetupFunction against the simulated analyzer. The Sampling helper biases SMU1
 * at 1 V, so the simulated load gives 1 mA, and selects the named data. The tests check the data
 * columns, the arming and the trigger wiring on one and two frames. They also cover the
 * missing-bias error, and an error found while waiting for a sample, which must make the function
 * abort the channel.
 */
using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Functions;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;
using Instrument;
using Xunit;

namespace TelbeTo.Tests
{
	public class IvtSamplingTests
	{
		[Fact]
		public void SamplesSmu1BiasedOnOneFrameArmedInternally()
		{
			using (Bench bench = Bench.Start(1, "1:MPSMU,2:MPSMU"))
			{
				IvtSamplingSetupFunction f = Sampling(bench, 10, "Time", "I1", "Index");
				List<double[]> rows = Bench.Sink(f);

				Assert.True(f.Invoke());
				// Ten samples plus the closing null row.
				Assert.Equal(11, rows.Count);
				Assert.Null(rows[10]);
				for (int k = 0; k < 10; k++)
				{
					// The columns are not in selection order: column 0 is Index, counting from 1.
					Assert.Equal(k + 1, rows[k][0]);
					// Column 1 is I1: 1 V over the simulated load is 1 mA.
					Assert.Equal(1.0 / 1000.0, rows[k][1], 12);
					// Column 2 is Time, which must increase from sample to sample.
					if (k > 0) Assert.True(rows[k][2] > rows[k - 1][2]);
				}
				SimChannel smu1 = bench.Analyzer.Frames[0][1];
				Assert.True(smu1.TranArmInternal && smu1.AcqArmInternal);
				Assert.False(smu1.SourceTriggerOutput || smu1.SenseTriggerOutput);
				// On one frame the channel is armed internally and started by INIT, with no
				// trigger output.
				Assert.Equal("INIT", smu1.StartedBy);
			}
		}

		[Fact]
		public void BiasAndMonitorOnTwoFramesStartOnTheMainTrigger()
		{
			using (Bench bench = Bench.Start(2, "1:MPSMU,101:MPSMU"))
			{
				IvtSamplingSetupFunction f = Sampling(bench, 3, "I101", "I1");
				List<double[]> rows = Bench.Sink(f);

				Assert.True(f.Invoke());
				Assert.Equal(4, rows.Count);
				// I1 comes first here too: SMU1's bias gives 1 mA.
				Assert.Equal(1.0 / 1000.0, rows[2][0], 12);
				// I101, the unbiased module on frame 1, reads 0.
				Assert.Equal(0.0, rows[2][1], 12);
				Assert.Equal("DIO", bench.Analyzer.Frames[0].TerminalFunction(1));
				// The two frames are linked through frame 0's terminal 1 as DIO and frame 1's
				// terminal 2 as trigger input.
				Assert.Equal("TINP", bench.Analyzer.Frames[1].TerminalFunction(2));
				Assert.Equal("TRIGGER", bench.Analyzer.Frames[0][1].StartedBy);
				// Frame 1 channel 1 is the module in slot 101; both channels wait for the trigger
				// instead of INIT.
				Assert.Equal("TRIGGER", bench.Analyzer.Frames[1][1].StartedBy);
			}
		}

		[Fact]
		public void NoBiasThrows()
		{
			using (Bench bench = Bench.Start(1, "1:MPSMU"))
			{
				IvtSamplingSetupFunction f = new IvtSamplingSetupFunction(bench.Context);

				// With no bias setup added, there is nothing to monitor, so Invoke throws.
				Assert.Throws<IvtSamplingMonitoringException>(() => f.Invoke());
			}
		}

		[Fact]
		public void ErrorSeenAtAReadTimeoutAbortsTheTrigger()
		{
			using (Bench bench = Bench.Start(1, "1:MPSMU,2:MPSMU"))
			{
				IvtSamplingSetupFunction f = Sampling(bench, 2, "Index", "I1");
				f.Sampling.Interval.Value = 4;   // the second sample comes after the read has timed out
				// After each row, RaiseError puts an error in SMU1's frame queue, so the error is
				// seen when the read for the next sample times out.
				f.SetDataSinker(bench.RaiseError);

				Assert.Throws<GenericSetupException>(() => f.Invoke());
				// The function must send an abort to channel 1 before it throws.
				Assert.Contains(":ABOR (@1)", bench.Analyzer.Frames[0].Log);
			}
		}

		/// <summary>SMU1 biased at 1 V, count samples, the named data selected.</summary>
		private static IvtSamplingSetupFunction Sampling(Bench bench, int count, params string[] names)
		{
			IvtSamplingSetupFunction f = new IvtSamplingSetupFunction(bench.Context);
			SmuIvBiasSetup bias = new SmuIvBiasSetup(bench.Context, new SmuDescriptor("SMU1"));
			bias.Bias.Source.Value = 1.0;
			f.Bias.Sequence.Add(bias);
			f.Sampling.SampleCount = count;
			DatumDescriptorSet selection = new DatumDescriptorSet();
			foreach (string name in names) selection.Add(new DatumDescriptor(name));
			f.SelectData(selection);
			return f;
		}
	}
}
