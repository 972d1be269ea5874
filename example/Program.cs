/*
 * Runs one demonstration pass over one or more analyzer frames. When no host:port arguments are
 * given, it starts an in-process simulated analyzer and uses its addresses. All later steps share
 * one setup context opened over those addresses: they list the channel units, run the frame
 * trigger I/O test and the unit self-test, and set two standby channels. Four measurement setups
 * then run, each writing its rows through PrintRow, and a calibration finishes the pass. The
 * simulated analyzer is disposed in the finally block, so it is stopped even when a step throws.
 */
using System;
using System.IO;
using System.Threading;
using Agilent.B1500.DataModels;
using Agilent.B1500.Details;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Functions;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;
using Instrument;

namespace Example
{
	/// <summary>
	/// Connects to the frames given as host:port arguments, or starts the simulated analyzer
	/// in-process when none are given, and runs each job once.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			Analyzer analyzer = null;
			string[] addresses = args;
			if (addresses.Length == 0)
			{
				AnalyzerOptions options = new AnalyzerOptions();
				options.Frames = 2;
				options.Modules = "1:MPSMU,2:MPSMU,101:HPSMU";
				options.TestMilliseconds = 20;
				analyzer = new Analyzer(options);
				analyzer.Start();
				addresses = analyzer.Addresses;
				Console.WriteLine("Started the simulated analyzer at " + string.Join(" ", addresses));
			}
			try
			{
				using (SetupContext context = new SetupContext(addresses))
				{
					// This is made the global context before the diagnosis, standby and
					// measurement objects below are created, while the context is still open.
					Setup.GlobalContext = context;
					foreach (ChannelUnit unit in context.Configuration.GetChannelUnits())
					{
						Console.WriteLine("Slot " + unit.Slot + ": " + unit + " " + unit.Model + " " + unit.Revision);
					}

					MainFrameDiagnosis frames = new MainFrameDiagnosis(context.Cuios);
					frames.TriggerIO.Diagnose();
					Console.WriteLine("Trigger I/O test: " + frames.TriggerIO.Result + ", ROM revision of frame 1: " + frames.GetRomRevision(1));
					frames.Dispose();

					using (UnitDiagnosis diagnosis = new UnitDiagnosis(context))
					{
						diagnosis.Diagnose();
						// This waits for at least one signal, then checks Diagnosing after each
						// one, so the loop ends at the first signal that finds the diagnosis
						// finished.
						do diagnosis.StateChanged.WaitOne(); while (diagnosis.Diagnosing);
						// The worker leaves just after its last signal; QueryLastResults refuses until then.
						while (!diagnosis.QueryLastResults()) Thread.Sleep(10);
						diagnosis.ThrowRuntimeException();
						for (int i = 0; i < diagnosis.Count; i++)
						{
							// The indexer returns a base type, so each entry is cast to read its
							// model, revision and notes.
							UnitDiagnosisItem item = (UnitDiagnosisItem)diagnosis[i];
							Console.WriteLine("Self-test of " + item.Target + " (" + item.Model + " " + item.Revision + "): " + item.Result + " " + item.Notes);
						}
					}

					// Standby channels: SMU1 held at 5 V, SMU101 at 1 mA between measurements.
					PrivateProfile.Folder = Path.Combine(Path.GetTempPath(), "TelbeTo.Example");
					// The folder has already been moved to the temp directory, so the standby
					// definition that the manager saves lands there and not in the user's local
					// application data.
					StandbyChannelControl standby = StandbyChannelManager.Control;
					for (int i = 0; i < standby.Definition.Count; i++)
					{
						StandbyChannelAssignment entry = standby.Definition[i];
						// Only these two entries change; every other entry keeps the values it was
						// loaded with.
						if (entry.Unit.Name == "SMU1" || entry.Unit.Name == "SMU101")
						{
							bool volts = entry.Unit.Name == "SMU1";
							entry.Standby = true;
							entry.Mode = volts ? StandbyChannelAssignment.OpMode.V : StandbyChannelAssignment.OpMode.I;
							entry.Bias = volts ? 5.0 : 0.001;
							entry.Compliance = volts ? 0.01 : 10.0;
						}
					}
					standby.StandbyOn();
					Console.WriteLine("Standby: " + standby.State);
					StandbyChannelManager.Terminate();
					Console.WriteLine("Standby: " + standby.State + ", list saved in " + PrivateProfile.Folder);

					// I/V sweep: SMU1 from 0 to 1 V in 11 points, SMU2 held at 0 V.
					IvSweepSetupFunction sweep = new IvSweepSetupFunction(context);
					// Only stop, points and compliance are set here. With the start at 0, 11
					// points give steps of (1 - 0) / 10 = 0.1 V.
					sweep.Sweep.Primary.Unit = new SmuDescriptor("SMU1");
					sweep.Sweep.Primary.Sweep.Stop.Value = 1.0;
					sweep.Sweep.Primary.Sweep.Points = 11;
					sweep.Sweep.Primary.Sweep.Compliance.Value = 0.1;
					sweep.Bias.Sequence.Add(new SmuIvBiasSetup(context, new SmuDescriptor("SMU2")));
					sweep.SetDataSinker(PrintRow);
					Console.WriteLine("I/V sweep: " + Names(sweep.GetData()));
					sweep.Invoke();

					// I/V list sweep: SMU1 puts out 0, 0.5, 2 and 1 V, one value per point.
					IvListSweepSetupFunction list = new IvListSweepSetupFunction(context);
					// Depth must be raised to 4 before CopyTo, because a new list holds one value
					// and CopyTo needs room for all four.
					SmuIvListSweepSetup listed = list.Sweep.Primary.Sequence[0];
					double[] values = { 0, 0.5, 2, 1 };
					listed.Sweep.Sources.Depth = values.Length;
					values.CopyTo(listed.Sweep.Sources[0], 0);
					list.SetDataSinker(PrintRow);
					Console.WriteLine("I/V list sweep: " + Names(list.GetData()));
					list.Invoke();

					// Multi-channel I/V sweep: SMU1 from 0 to 1 V and SMU2 from 0 to 2 V together, 5 points.
					MultiChannelIvSweepSetupFunction multi = new MultiChannelIvSweepSetupFunction(context);
					// With 5 points and starts at 0, SMU1 steps by 1 / 4 = 0.25 V and SMU2 steps
					// by 2 / 4 = 0.5 V.
					multi.Sweep.Primary.SampleCount = 5;
					multi.Sweep.Primary.Sequence[0].Sweep.Stop.Value = 1.0;
					SmuIvSweepRangeSetup second = new SmuIvSweepRangeSetup(context, new SmuDescriptor("SMU2"));
					second.Sweep.Stop.Value = 2.0;
					multi.Sweep.Primary.Sequence.Add(second);
					multi.SetDataSinker(PrintRow);
					Console.WriteLine("Multi-channel I/V sweep: " + Names(multi.GetData()));
					multi.Invoke();

					// I/V-t sampling: SMU1 held at 1 V, 10 samples 1 ms apart.
					IvtSamplingSetupFunction sampling = new IvtSamplingSetupFunction(context);
					SmuIvBiasSetup held = new SmuIvBiasSetup(context, new SmuDescriptor("SMU1"));
					held.Bias.Source.Value = 1.0;
					sampling.Bias.Sequence.Add(held);
					sampling.Sampling.SampleCount = 10;
					sampling.SelectData(sampling.CollectData());
					sampling.SetDataSinker(PrintRow);
					Console.WriteLine("I/V-t sampling: " + Names(sampling.GetData()));
					sampling.Invoke();

					using (Calibration calibration = new Calibration(context))
					{
						calibration.Calibrate();
						do calibration.StateChanged.WaitOne(); while (calibration.Calibrating);
						Thread.Sleep(100); // let the worker leave: Dispose cannot abort it
						calibration.ThrowRuntimeException();
						for (int i = 0; i < calibration.Count; i++)
						{
							CalibrationItem item = (CalibrationItem)calibration[i];
							Console.WriteLine("Calibration of " + item.Target + ": " + item.Result + " " + item.Notes);
						}
					}
				}
			}
			finally
			{
				if (analyzer != null) analyzer.Dispose();
			}
			return 0;
		}

		/// <summary>
		/// This joins the datum names with ", ", for example "I1, V1"; an empty set gives an empty
		/// string.
		/// </summary>
		private static string Names(DatumDescriptorSet data)
		{
			string names = string.Empty;
			for (int i = 0; i < data.Count; i++) names += (i == 0 ? "" : ", ") + data[i].Name;
			return names;
		}

		/// <summary>
		/// A null row prints nothing. The first value gets two leading spaces and the rest follow
		/// after ", ", each in G4 form, so 0.123456 prints as "  0.1235".
		/// </summary>
		private static int PrintRow(IQualifiedDouble[] row)
		{
			if (row == null) return 0;
			string values = string.Empty;
			for (int i = 0; i < row.Length; i++) values += (i == 0 ? "  " : ", ") + row[i].Value.ToString("G4");
			Console.WriteLine(values);
			return 0;
		}
	}
}
