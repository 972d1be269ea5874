using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Functions;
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

		public void Dispose()
		{
			Context.Dispose();
			Analyzer.Dispose();
		}
	}
}
