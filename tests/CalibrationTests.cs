/*
 * Runs Calibration against two simulated frames holding three MPSMU modules, in slots 1, 2 and
 * 101. The modules named by FailCalSlots fail their calibration. Each test waits through
 * WaitForEnd. WaitForEnd loops on StateChanged until Calibrating is false, then gives the worker
 * 100 ms to leave before both usings dispose it. The tests cover a plain run, a failing module,
 * automatic runs and an abort during a slow module.
 */
using System;
using System.Threading;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Functions;
using Instrument;
using Xunit;

namespace TelbeTo.Tests
{
	public class CalibrationTests
	{
		[Fact]
		public void CalibratePassesEveryEnabledModule()
		{
			using (Bench bench = new Bench(Options(new int[0])))
			using (Calibration calibration = new Calibration(bench.Context))
			{
				// Items follow slot order (0 is slot 1, 1 is slot 2, 2 is slot 101), so this skips
				// slot 2, which then keeps the None result.
				Item(calibration, 1).Enabled = false;
				Assert.True(calibration.Calibrate());
				// A second call made right after the first returns false, as a run has already
				// been started.
				Assert.False(calibration.Calibrate());
				WaitForEnd(calibration);
				// Must return without throwing, so the run ended without a runtime error.
				calibration.ThrowRuntimeException();

				Assert.Equal(3, calibration.Count);
				Assert.Equal(CalibrationItem.Pass, Item(calibration, 0).Result);
				Assert.Equal(CalibrationItem.None, Item(calibration, 1).Result);
				Assert.Equal(CalibrationItem.Pass, Item(calibration, 2).Result);
			}
		}

		[Fact]
		public void FailingModuleIsMasked()
		{
			using (Bench bench = new Bench(Options(new int[] { 2 })))
			using (Calibration calibration = new Calibration(bench.Context))
			{
				Assert.True(calibration.Calibrate());
				WaitForEnd(calibration);
				CalibrationItem failed = Item(calibration, 1);
				Assert.Equal(CalibrationItem.Fail, failed.Result);
				// With FailCalSlots {2}, item 1 (slot 2) fails, and its notes name Channel2.
				Assert.Contains("Calibration failed; Channel2", failed.Notes);
				Assert.Equal(CalibrationItem.Pass, Item(calibration, 2).Result);
				// The failed module's entry in the configuration map is cleared to null.
				Assert.Null(bench.Context.Configuration.Map[(IResourceDescriptor)failed.Target]);
			}
		}

		[Fact]
		public void AutomationRunsByItselfUntilSuspended()
		{
			using (Bench bench = new Bench(Options(new int[0])))
			using (Calibration calibration = new Calibration(bench.Context))
			{
				// No Calibrate call is made; enabling automation with a 1 s interval starts the
				// run by itself.
				calibration.Automation.Interval = TimeSpan.FromSeconds(1);
				calibration.Automation.Enabled = true;
				WaitForEnd(calibration);
				Assert.Equal(CalibrationItem.Pass, Item(calibration, 2).Result);

				Assert.True(calibration.Automation.Suspend());
				calibration.StateChanged.Reset();
				// Waiting 1.5 s, longer than the 1 s interval, without a signal shows that no
				// further run began after Suspend.
				Assert.False(calibration.StateChanged.WaitOne(1500));
			}
		}

		[Fact]
		public void AbortEndsTheRunWhileTheModuleDoesNotAnswer()
		{
			AnalyzerOptions options = Options(new int[0]);
			// The module takes 20 s to answer its calibration query, far longer than WaitForEnd's
			// 10 s wait.
			options.TestMilliseconds = 20000;
			using (Bench bench = new Bench(options))
			using (Calibration calibration = new Calibration(bench.Context))
			{
				Assert.True(calibration.Calibrate());
				while (!bench.Analyzer.Frames[0].Log.Contains("*CAL?")) Thread.Sleep(10);
				// Abort is called only once frame 0 has logged *CAL?, so the run is blocked on the
				// module's reply.
				calibration.Abort();
				WaitForEnd(calibration);
				// The aborted module gets no result at all, rather than a failure.
				Assert.Equal(CalibrationItem.None, Item(calibration, 0).Result);
			}
		}

		private static AnalyzerOptions Options(int[] failCalSlots)
		{
			AnalyzerOptions options = new AnalyzerOptions();
			options.Frames = 2;
			options.Modules = "1:MPSMU,2:MPSMU,101:MPSMU";
			options.FailCalSlots = failCalSlots;
			// Keeps each module's test reply short, so whole runs finish quickly.
			options.TestMilliseconds = 10;
			return options;
		}

		private static CalibrationItem Item(Calibration calibration, int index)
		{
			// The indexer's result is cast to reach Result, Enabled, Notes and Target.
			return (CalibrationItem)calibration[index];
		}

		/// <summary>
		/// StateChanged is signalled as the run starts and again as it ends; the worker leaves just
		/// after, and Dispose cannot abort a live worker, so the test gives it that moment.
		/// </summary>
		private static void WaitForEnd(Calibration calibration)
		{
			do
			{
				// Each wait may take up to 10 s; a missing signal fails the test instead of
				// hanging it.
				Assert.True(calibration.StateChanged.WaitOne(10000));
			}
			while (calibration.Calibrating);
			Thread.Sleep(100);
		}
	}
}
