using System;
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

		public void Dispose()
		{
			Context.Dispose();
			Analyzer.Dispose();
		}
	}
}
