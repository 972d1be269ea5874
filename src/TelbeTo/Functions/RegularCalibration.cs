using System;
using System.Threading;

using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions
{
	/// <summary>
	/// The automatic calibration: while enabled, a timer calls back at every interval, and the
	/// owner of the callback then runs Calibrate on its own thread.
	/// </summary>
	public class RegularCalibration : Spa.Functions.IRegularCalibration, Spa.Functions.ServiceInterface.IRegularCalibration, IDisposable
	{
		/// <summary>Called at every interval while the automation is enabled.</summary>
		public delegate void Callback(RegularCalibration sender);

		public RegularCalibration(ISetupContext context, Callback callback, CalibrationItem[] items)
		{
			if (context == null) throw new ArgumentNullException("context");
			if (callback == null) throw new ArgumentNullException("callback");
			if (items == null) throw new ArgumentNullException("items");
			this.callback = callback;
			this.items = items;
			this.interval = TimeSpan.FromMinutes(30);
			this.enabled = false;
			this.running = false;
			this.aborting = false;
			this.sync = new object();
			this.timer = new Timer(new TimerCallback(this.Tick), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
		}

		/// <summary>Switches the automation on or off; on, the first run is due one interval later.</summary>
		public bool Enabled
		{
			get { return enabled; }
			set
			{
				lock (sync)
				{
					enabled = value;
					Schedule();
				}
			}
		}

		/// <summary>The time between two automatic runs; 30 minutes unless set.</summary>
		public TimeSpan Interval
		{
			get { return interval; }
			set
			{
				if (value <= TimeSpan.Zero) throw new ArgumentOutOfRangeException("value", value, "The interval must be positive.");
				lock (sync)
				{
					interval = value;
					Schedule();
				}
			}
		}

		/// <summary>
		/// Calibrates every enabled item in turn and stops between items once aborted. An automatic
		/// run: it does nothing while the automation is switched off.
		/// </summary>
		public void Calibrate()
		{
			lock (sync)
			{
				if (!enabled || running)
				{
					aborting = false;
					return;
				}
				running = true;
			}
			try
			{
				for (int i = 0; (i < items.Length) && !aborting; i++)
				{
					if (items[i].Enabled) items[i].Calibrate();
				}
			}
			finally
			{
				lock (sync)
				{
					// The flag is cleared when the run ends, not when it starts, so an abort made
					// before the worker reaches this run still stops it.
					aborting = false;
					running = false;
				}
			}
		}

		/// <summary>Stops the run after the item in progress, which is aborted too.</summary>
		public void Abort()
		{
			aborting = true;
			foreach (CalibrationItem item in items) item.Abort();
		}

		/// <summary>
		/// Switches the automation off unless an automatic run is in progress; false when it is.
		/// </summary>
		public bool Suspend()
		{
			lock (sync)
			{
				if (running) return false;
				enabled = false;
				Schedule();
				return true;
			}
		}

		/// <summary>Stops the timer and waits for a callback in progress to return.</summary>
		public void Dispose()
		{
			lock (sync)
			{
				enabled = false;
			}
			using (ManualResetEvent stopped = new ManualResetEvent(false))
			{
				if (timer.Dispose(stopped)) stopped.WaitOne();
			}
		}

		private void Schedule()
		{
			TimeSpan due = enabled ? interval : Timeout.InfiniteTimeSpan;
			timer.Change(due, due);
		}

		/// <summary>
		/// The callback is made under the lock, so once Suspend has returned true no callback can
		/// start a run.
		/// </summary>
		private void Tick(object state)
		{
			lock (sync)
			{
				if (!enabled || running) return;
				callback(this);
			}
		}

		private Callback callback;
		private CalibrationItem[] items;
		private TimeSpan interval;
		private volatile bool enabled;
		private volatile bool running;
		private volatile bool aborting;
		private object sync;
		private Timer timer;
	}
}
