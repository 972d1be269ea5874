/*
 * Exercises the control-unit bus against the in-process simulated analyzer. One test covers a read
 * that times out while the reply is still coming, and checks that the next reads stay in step. The
 * other checks that a queued, out-of-range write raises ErrorOccurred when the queue is flushed,
 * and that Setup.ThrowOnError then lists the unit's error code.
 */
using System;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;
using Instrument;
using Xunit;
using TimeoutException = Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException;

namespace TelbeTo.Tests
{
	public class BusTests
	{
		[Fact]
		public void LateReplyFollowsTimedOutRead()
		{
			AnalyzerOptions options = new AnalyzerOptions();
			// The simulated self-test answers only after this delay, so the 20 ms read below runs
			// out before the reply arrives.
			options.TestMilliseconds = 300;
			using (Bench bench = new Bench(options))
			{
				IControlUnitIO cuio = bench.Context.Cuio;
				cuio.Write(new TstQ());
				// The expected type is the bus's own TimeoutException, aliased in the usings, not
				// System.TimeoutException.
				Assert.Throws<TimeoutException>(() => cuio.ReadAsString(20));
				// The delayed self-test reply is not lost: the next read, given 5 s, receives it.
				Assert.Equal("0", cuio.ReadAsString(5000));
				// The status query sent after the timeout is answered after the late reply and
				// must not be taken for the next reply.
				Assert.StartsWith("SIMULATED", cuio.QueryAsString(new IdnQ(), 5000));
			}
		}

		[Fact]
		public void FlushReportsUnitErrorAndThrowOnErrorListsIt()
		{
			using (Bench bench = Bench.Start(1, "1:MPSMU"))
			{
				IControlUnitIO cuio = bench.Context.Cuio;
				bool raised = false;
				cuio.ErrorOccurred += delegate { raised = true; };
				// Inside the queue, the write is held until FlushQueue, and the flush is what
				// reads the status and raises the event.
				cuio.OpenQueue();
				cuio.Write(new ChannelCommand(":SOUR:VOLT", "999", new Channel(0, 1)));
				cuio.FlushQueue();
				cuio.CloseQueue();
				Assert.True(raised);

				// This call must not throw.
				Setup.ThrowOnError(bench.Context, new ErrorCode[] { new ErrorCode(-222) });
				// The same write, sent outside a queue, leaves an error that the next ThrowOnError
				// call reports as a GenericSetupException whose message contains the code -222.
				cuio.Write(new ChannelCommand(":SOUR:VOLT", "999", new Channel(0, 1)));
				GenericSetupException e = Assert.Throws<GenericSetupException>(() => Setup.ThrowOnError(bench.Context, null));
				Assert.Contains("(-222)", e.Message);
			}
		}
	}
}
