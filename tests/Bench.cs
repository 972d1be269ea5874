using System;
using System.Collections.Generic;
using System.Threading;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Functions;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;
using Instrument;

namespace TelbeTo.Tests
{
	/// <summary>
	/// A simulated analyzer started in-process and a context connected to it.
	/// </summary>
	public sealed class Bench : IDisposable
	{
		public readonly Analyzer Analyzer;
		public readonly SetupContext Context;

		public Bench(AnalyzerOptions options)
		{
			Analyzer = new Analyzer(options);
			Analyzer.Start();
			Context = new SetupContext(Analyzer.Addresses);
		}

		public static Bench Start(int frames, string modules)
		{
			AnalyzerOptions options = new AnalyzerOptions();
			options.Frames = frames;
			options.Modules = modules;
			return new Bench(options);
		}

		/// <summary>Copies of the rows the function sinks; null where the data ended.</summary>
		public static List<double[]> Sink(MeasurementFunction f)
		{
			List<double[]> rows = new List<double[]>();
			f.SetDataSinker(delegate (IQualifiedDouble[] row)
			{
				rows.Add(row == null ? null : Array.ConvertAll(row, delegate (IQualifiedDouble q) { return q.Value; }));
				return 0;
			});
			return rows;
		}

		/// <summary>A data sinker that makes frame 0 report an error at each row, as a failing instrument would.</summary>
		public int RaiseError(IQualifiedDouble[] row)
		{
			if (row == null) return 0;
			// An out-of-range value puts an error in the queue; the flush reads the status byte.
			Context.Cuio.Write(new FixedCommand(":SYST:WAIT:OFFS -1"));
			Context.Cuio.FlushQueue();
			return 0;
		}

		/// <summary>Sinks the rows; 100 ms after the first, the returned thread aborts f.</summary>
		public static Thread AbortAfterFirstRow(MeasurementFunction f)
		{
			Thread abort = new Thread(delegate () { Thread.Sleep(100); f.Abort(); });
			f.SetDataSinker(delegate (IQualifiedDouble[] row)
			{
				if (row != null && abort.ThreadState == ThreadState.Unstarted) abort.Start();
				return 0;
			});
			return abort;
		}

		public void Dispose()
		{
			Context.Dispose();
			Analyzer.Dispose();
		}
	}
}
