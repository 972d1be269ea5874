/*
 * Runs UnitDiagnosis against a simulated two-frame analyzer with three SMU modules and checks the
 * result recorded for each module. Options builds the analyzer settings: FailTestSlots picks the
 * slots whose self-test fails, and TestMilliseconds controls how long a self-test takes to answer.
 * A run starts with Diagnose and continues on a worker. WaitForEnd waits for the state signal and
 * for QueryLastResults to succeed before any results are read.
 */
using System.Threading;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Functions;
using Instrument;
using Xunit;

namespace TelbeTo.Tests
{
	public class UnitDiagnosisTests
	{
		[Fact]
		public void DiagnosePassesEveryModuleOfBothFrames()
		{
			AnalyzerOptions options = Options(new int[0]);
			using (Bench bench = new Bench(options))
			using (UnitDiagnosis diagnosis = new UnitDiagnosis(bench.Context))
			{
				Assert.True(diagnosis.Diagnose());
				// A second Diagnose while the first run is still going returns false, and
				// QueryLastResults refuses for the same reason.
				Assert.False(diagnosis.Diagnose());
				Assert.False(diagnosis.QueryLastResults());
				WaitForEnd(diagnosis);
				// Expected to complete without throwing after a run where every module passes.
				diagnosis.ThrowRuntimeException();

				Assert.Equal(3, diagnosis.Count);
				// Items follow slot order 1, 2, 101, matching the Modules string in Options.
				string[] models = { "MPSMU", "HPSMU", "HRSMU" };
				for (int i = 0; i < diagnosis.Count; i++)
				{
					UnitDiagnosisItem item = (UnitDiagnosisItem)diagnosis[i];
					Assert.Equal(UnitDiagnosisItem.Pass, item.Result);
					Assert.Equal(models[i], item.Model);
					Assert.Equal("B.02.00", item.Revision);
				}
			}
		}

		[Fact]
		public void FailingModuleIsMaskedUntilItPasses()
		{
			AnalyzerOptions options = Options(new int[] { 101 });
			using (Bench bench = new Bench(options))
			using (UnitDiagnosis diagnosis = new UnitDiagnosis(bench.Context))
			{
				Assert.True(diagnosis.Diagnose());
				WaitForEnd(diagnosis);
				UnitDiagnosisItem failed = (UnitDiagnosisItem)diagnosis[2];
				Assert.Equal(UnitDiagnosisItem.Fail, failed.Result);
				Assert.Contains("Self-test failed; Channel1", failed.Notes);
				Assert.Equal(UnitDiagnosisItem.Pass, ((UnitDiagnosisItem)diagnosis[0]).Result);
				// The failed slot-101 module is taken out of the configuration map, leaving two
				// descriptors.
				Assert.Equal(2, bench.Context.Configuration.Map.GetResourceDescriptors().Count);
				Assert.Null(bench.Context.Configuration.Map[(IResourceDescriptor)failed.Target]);

				// Changing the shared options object lets the next run on the same bench pass, and
				// the item already held is updated in place while its resource returns to the map.
				options.FailTestSlots = new int[0];
				Assert.True(diagnosis.Diagnose());
				WaitForEnd(diagnosis);
				Assert.Equal(UnitDiagnosisItem.Pass, failed.Result);
				Assert.NotNull(bench.Context.Configuration.Map[(IResourceDescriptor)failed.Target]);
			}
		}

		[Fact]
		public void AbortEndsTheRunWhileTheModuleDoesNotAnswer()
		{
			AnalyzerOptions options = Options(new int[0]);
			// 20 s is far past the abort point, so the module is still silent when Abort is
			// called.
			options.TestMilliseconds = 20000;
			using (Bench bench = new Bench(options))
			using (UnitDiagnosis diagnosis = new UnitDiagnosis(bench.Context))
			{
				Assert.True(diagnosis.Diagnose());
				while (!bench.Analyzer.Frames[0].Log.Contains("*TST?")) Thread.Sleep(10);
				diagnosis.Abort();
				WaitForEnd(diagnosis);
				// An aborted module keeps the None result instead of Pass or Fail.
				Assert.Equal(UnitDiagnosisItem.None, ((UnitDiagnosisItem)diagnosis[0]).Result);
			}
		}

		private static AnalyzerOptions Options(int[] failTestSlots)
		{
			AnalyzerOptions options = new AnalyzerOptions();
			options.Frames = 2;
			options.Modules = "1:MPSMU,2:HPSMU,101:HRSMU";
			options.Revision = "B.02.00";
			options.FailTestSlots = failTestSlots;
			options.TestMilliseconds = 10;
			return options;
		}

		/// <summary>
		/// StateChanged is signalled as the run starts and again as it ends; the worker leaves just
		/// after, and QueryLastResults refuses until it has (Dispose cannot abort a live worker).
		/// </summary>
		private static void WaitForEnd(UnitDiagnosis diagnosis)
		{
			do
			{
				// Each wait allows 10 s for the next signal and repeats while Diagnosing is still
				// true.
				Assert.True(diagnosis.StateChanged.WaitOne(10000));
			}
			while (diagnosis.Diagnosing);
			// Polls at most 500 times at 10 ms, about 5 s, for the worker to leave.
			for (int i = 0; !diagnosis.QueryLastResults(); i++)
			{
				Assert.True(i < 500);
				Thread.Sleep(10);
			}
		}
	}
}
