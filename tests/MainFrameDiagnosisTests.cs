/*
 * Tests MainFrameDiagnosis, built on two simulated frames joined by trigger lines. One test checks
 * a passing trigger test, the ROM revision query, clearing the results and the error raised after
 * a frame disconnects. The other cuts one trigger line and expects the failure to name that line's
 * terminal. Each test disposes the diagnosis itself, before the bench is disposed.
 */
using System;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Functions;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Functions.ServiceInterface;
using Instrument;
using Xunit;

namespace TelbeTo.Tests
{
	public class MainFrameDiagnosisTests
	{
		[Fact]
		public void TriggerIoPassesAcrossTwoFrames()
		{
			using (Bench bench = Bench.Start(2, "1:MPSMU,101:MPSMU"))
			{
				MainFrameDiagnosis diagnosis = new MainFrameDiagnosis(bench.Context.Cuios);
				diagnosis.TriggerIO.Diagnose();
				Assert.Equal("PASS", diagnosis.TriggerIO.Result.ToString());
				Assert.True(diagnosis.ResultUpdated.WaitOne(0));
				// A.01.00 is the simulator's revision; slot 9 has no module and gives an empty
				// string.
				Assert.Equal("A.01.00", diagnosis.GetRomRevision(1));
				Assert.Equal("", diagnosis.GetRomRevision(9));
				diagnosis.ClearResults();
				// After clearing, the result shows as four dashes rather than PASS or FAIL.
				Assert.Equal("----", diagnosis.TriggerIO.Result.ToString());

				bench.Analyzer.Frames[0].Disconnect();
				// After frame 0 drops its connection, ThrowRuntimeException raises the error.
				Assert.ThrowsAny<Exception>(() => diagnosis.ThrowRuntimeException());
				diagnosis.Dispose();
			}
		}

		[Fact]
		public void CutTriggerLineFailsNamingItsTerminal()
		{
			AnalyzerOptions options = new AnalyzerOptions();
			options.Frames = 2;
			options.Modules = "1:MPSMU,101:MPSMU";
			options.CutLine = 5;
			using (Bench bench = new Bench(options))
			{
				MainFrameDiagnosis diagnosis = new MainFrameDiagnosis(bench.Context.Cuios);
				TriggerAdapterDiagFailedException e = Assert.Throws<TriggerAdapterDiagFailedException>(() => diagnosis.TriggerIO.Diagnose());
				Assert.Equal(5, e.AdapterNumber);
				Assert.Equal("FAIL", diagnosis.TriggerIO.Result.ToString());
				diagnosis.Dispose();
			}
		}
	}
}
