/*
 * Runs a list-sweep IV measurement. Ten setup objects are preset, then configured in a fixed
 * order; a trigger is fired and data readers are polled row by row, with each row passed to
 * SinkData. SelectData, or SecureDataReaders when SelectData was never called, splits the selected
 * data descriptors among a monitor reader, a sweep reader, a bias reader and a NaN generator for
 * whatever is left. Feed and StepAndFeed lay out each row buffer in that same reader order.
 * InvokeMeasurement uses Feed for a single primary sweep and StepAndFeed to repeat the primary
 * sweep once per secondary step. SwitchMonitorMode picks DC or pulsed mode first, and pulsed mode
 * adds a check of pulse widths against limits derived from sources, compliances and the pulse
 * period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.B1500.DataModels;
using Agilent.B1500.Details;
using Agilent.B1500.ObjectModels;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using TimeoutException = Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions
{
	public abstract class IvListSweepSetupFunctionBase : MeasurementFunction, IIvListSweepSetupFunction
	{
		// Member fields
		protected MultiChannelPortSetup port;
		/// <summary>
		/// Setup objects owned by this function; the copy constructor clones each one, so two
		/// function instances never share a setup.
		/// </summary>
		protected IvListSweepSourceSetup sweep;
		protected MultiChannelBiasSetup bias;
		protected MultiChannelIvPulseSetup pulse;
		protected IvListSweepMonitorSetup monitor;
		protected IvListSweepTimingSetup timing;
		protected AdcSetup adc;
		protected WaitTimeSetup wait;
		protected MultiChannelSpguSetupStub spgu;
		protected SelectorSemiconductorRelaySetupStub selectorRelay;

		private InternalTrigger trigger;
		/// <summary>
		/// The readers stay null until SelectData or SecureDataReaders builds them; Feed and
		/// StepAndFeed dereference all four without checking.
		/// </summary>
		private IChannelDataReader sweepDataReader;
		private IChannelDataReader biasDataReader;
		private IChannelDataReader monitorDataReader;
		private NanDataGeneratorSet nanDataReader;

		// Constructor

		/// <summary>
		///  constructor
		/// </summary>
		protected IvListSweepSetupFunctionBase (ISetupContext context,
			MultiChannelPortSetup port,
			IvListSweepSourceSetup sweep,
			MultiChannelBiasSetup bias,
			MultiChannelIvPulseSetup pulse,
			IvListSweepMonitorSetup monitor,
			IvListSweepTimingSetup timing,
			AdcSetup adc,
			WaitTimeSetup wait,
			MultiChannelSpguSetupStub spgu,
			SelectorSemiconductorRelaySetupStub selectorRelay)
			: base (context)
		{
			// All ten setups must be non-null, because every later method uses them without null
			// checks.
			Throw.ForNullArgs (port, sweep, bias, pulse, monitor, timing, adc, wait, spgu,
				selectorRelay);

			(this.port = port).Preset (context);
			(this.sweep = sweep).Preset (context);
			(this.bias = bias).Preset (context);
			(this.pulse = pulse).Preset (context);
			(this.monitor = monitor).Preset (context);
			(this.timing = timing).Preset (context);
			(this.adc = adc).Preset (context);
			(this.wait = wait).Preset (context);
			(this.spgu = spgu).Preset (context);
			(this.selectorRelay = selectorRelay).Preset (context);

			// The readers are not built here, so a new function has no data selection until
			// SelectData or the first measurement.
			this.trigger = new InternalTrigger (context);
			this.sweepDataReader = null;
			this.biasDataReader = null;
			this.monitorDataReader = null;
			this.nanDataReader = null;
		}

		/// <summary>
		///  copy constructor
		/// </summary>
		protected IvListSweepSetupFunctionBase (IvListSweepSetupFunctionBase x)
			: base (x)
		{
			// Each setup is cloned rather than shared, so changing the copy's setups leaves the
			// source function unchanged.
			this.port = (MultiChannelPortSetup)x.port.Clone ();
			this.sweep = (IvListSweepSourceSetup)x.sweep.Clone ();
			this.bias = (MultiChannelBiasSetup)x.bias.Clone ();
			this.pulse = (MultiChannelIvPulseSetup)x.pulse.Clone ();
			this.monitor = (IvListSweepMonitorSetup)x.monitor.Clone ();
			this.timing = (IvListSweepTimingSetup)x.timing.Clone ();
			this.adc = (AdcSetup)x.adc.Clone ();
			this.wait = (WaitTimeSetup)x.wait.Clone ();
			this.selectorRelay = (SelectorSemiconductorRelaySetupStub)x.selectorRelay.Clone ();
			this.spgu = (MultiChannelSpguSetupStub)x.spgu.Clone ();

			// The copy gets a fresh trigger bound to its own context, and its readers are reset,
			// so the copy rebuilds them from its own setups on the next selection or run.
			this.trigger = new InternalTrigger (this.Context);
			this.sweepDataReader = null;
			this.biasDataReader = null;
			this.monitorDataReader = null;
			this.nanDataReader = null;
		}

		// Interface properties
		IMultiChannelPortSetup IIvListSweepSetupFunction.Port
		{
			get
			{
				return this.port;
			}
		}
		/// <summary>
		/// Returns the same instance as the explicit interface property above, but with the
		/// concrete setup type. Each public property below pairs with an interface property in the
		/// same way.
		/// </summary>
		public MultiChannelPortSetup Port
		{
			get
			{
				return this.port;
			}
		}

		IIvListSweepSourceSetup IIvListSweepSetupFunction.Sweep
		{
			get
			{
				return this.sweep;
			}
		}
		public IvListSweepSourceSetup Sweep
		{
			get
			{
				return this.sweep;
			}
		}

		IMultiChannelBiasSetup IIvListSweepSetupFunction.Bias
		{
			get
			{
				return this.bias;
			}
		}
		public MultiChannelBiasSetup Bias
		{
			get
			{
				return this.bias;
			}
		}

		IMultiChannelIvPulseSetup IIvListSweepSetupFunction.Pulse
		{
			get
			{
				return this.pulse;
			}
		}
		public MultiChannelIvPulseSetup Pulse
		{
			get
			{
				return this.pulse;
			}
		}

		IIvListSweepMonitorSetup IIvListSweepSetupFunction.Monitor
		{
			get
			{
				return this.monitor;
			}
		}
		public IvListSweepMonitorSetup Monitor
		{
			get
			{
				return this.monitor;
			}
		}

		IIvListSweepTimingSetup IIvListSweepSetupFunction.Timing
		{
			get
			{
				return this.timing;
			}
		}
		public IvListSweepTimingSetup Timing
		{
			get
			{
				return this.timing;
			}
		}

		IAdcSetup IIvListSweepSetupFunction.Adc
		{
			get
			{
				return this.adc;
			}
		}
		public AdcSetup Adc
		{
			get
			{
				return this.adc;
			}
		}

		IWaitTimeSetup IIvListSweepSetupFunction.Wait
		{
			get
			{
				return this.wait;
			}
		}
		public WaitTimeSetup Wait
		{
			get
			{
				return this.wait;
			}
		}

		ISelectorSemiconductorRelaySetup IIvListSweepSetupFunction.SelectorRelay
		{
			get
			{
				return this.selectorRelay;
			}
		}
		public SelectorSemiconductorRelaySetupStub SelectorRelay
		{
			get
			{
				return this.selectorRelay;
			}
		}

		IMultiChannelSpguSetup IIvListSweepSetupFunction.Spgu
		{
			get
			{
				return this.spgu;
			}
		}
		public MultiChannelSpguSetupStub Spgu
		{
			get
			{
				return this.spgu;
			}
		}

		// Interface Methods
		public override void Preset (ISetupContext context)
		{
			// The private overload presets every setup and the trigger using this.Context rather
			// than the argument, so it runs after base.Preset.
			base.Preset (context);
			this.Preset ();
		}

		public void InspectSetups ()
		{
			// Only the sweep, bias and timing setups are inspected here; the other setups are
			// checked by their ThrowOnError calls during InvokeMeasurement.
			sweep.Inspect ();
			bias.Inspect ();
			timing.Inspect ();
		}

		public override DatumDescriptorSet CollectData ()
		{
			// Lists the data this function can offer: sweep and bias data plus the monitor time
			// stamps. A caller picks from it and passes the picks to SelectData.
			DatumDescriptorSet buffer = new DatumDescriptorSet ();

			// see feed()/stepAndFeed(), below
			sweep.CollectData (buffer);
			bias.CollectData (buffer);
			monitor.CollectTimeStampData (buffer);

			return buffer;
		}

		public override void SelectData (DatumDescriptorSet selection)
		{
			// A null selection is rejected before any reader is replaced, so the previous readers
			// stay in place.
			Verify.NotNull (selection);
			this.CreateDataReaders (selection);
		}

		public override DatumDescriptorSet GetData ()
		{
			// Builds the default readers if SelectData was never called, so GetData always
			// reflects an actual reader set.
			this.SecureDataReaders ();

			DatumDescriptorSet buffer = new DatumDescriptorSet ();
			// Descriptors are appended in sweep, bias, monitor, NaN order, the same order as the
			// row buffer offsets in Feed and StepAndFeed, so a descriptor's index matches its
			// value's position in each row. A null reader is skipped.
			if (this.sweepDataReader != null)
				this.Collect (buffer, this.sweepDataReader);
			if (this.biasDataReader != null)
				this.Collect (buffer, this.biasDataReader);
			if (this.monitorDataReader != null)
				this.Collect (buffer, this.monitorDataReader);
			if (this.nanDataReader != null)
				this.Collect (buffer, this.nanDataReader);

			return buffer;
		}

		public override int Var2Count
		{
			get
			{
				// Returns 0 when the secondary sweep is off; otherwise it returns the secondary
				// step count, which is also how many times StepAndFeed runs the primary sweep.
				if (!this.sweep.Secondary.Sweep.Enabled)
					return 0;
				else
					return this.sweep.Secondary.Sweep.Count;
			}
		}

		// Internal
		private const int feedTimeout = 3 * 1000;
		/// <summary>
		/// Used as milliseconds for the wind-up wait ceiling and for each WaitForIssue poll in
		/// WaitForSpguCompletion.
		/// </summary>
		private const int waitingErrorTimeout = 100;

		protected override bool InvokeMeasurement ()
		{
			try
			{
				// The feeding method is chosen before any setup runs; an enabled secondary sweep
				// means one primary sweep per secondary step.
				FeedingMethod feed = this.sweep.Secondary.Sweep.Enabled ? (FeedingMethod)this.StepAndFeed : this.Feed;

				// Readers must exist before feeding, and SwitchMonitorMode must run before
				// InspectPulseDutyCycle and IsPulsed below, because both read the monitor mode it
				// sets.
				this.SecureDataReaders ();
				this.SwitchMonitorMode ();

				this.Context.Cuios.ClearAllErrors ();
				this.Context.Cuios.ClearAllBuffers ();

				// Setup
				this.port.SetUp ();
				// With a bias-retentive primary sweep, the port is retained here and Stabilize is
				// skipped in the finally block, so the outputs keep their levels after the sweep.
				if (this.sweep.Primary.BiasRetentive)
				{
					this.port.Retain ();
				}
				try
				{
					// Each SetUp is followed by its ThrowOnError, so a bad setting fails at that
					// subsystem before later setups run. The pulse duty-cycle check runs before
					// pulse.SetUp.
					this.selectorRelay.SetUp ();
					this.selectorRelay.ThrowOnError ();
					this.InspectPulseDutyCycle ();
					this.pulse.SetUp ();
					if (this.IsPulsed ())
					{
						SmuPulseApertureTimingInspector.Inspect (this.Context, this.adc.HsAdc,
							this.pulse);
						SmuPulsePeakTimingInspector.Inspect (this.Context, this.pulse);
					}
					this.pulse.ThrowOnError ();
					this.bias.SetUp ();
					// Bias, sweep and monitor all get the primary point count as trigger count, so
					// each reader should deliver one value per primary step.
					this.bias.ApplyTriggerCount (this.sweep.Primary.Count);
					this.bias.ThrowOnError ();
					this.sweep.SetUp ();
					this.sweep.ApplyTriggerCount (this.sweep.Primary.Count);
					this.sweep.ThrowOnError ();
					// Timing needs the pulsed flag and the pulse setup before its own SetUp, and
					// it applies its values to bias, monitor, pulse and ADC before those are
					// finalized further down.
					this.timing.Pulsed = this.IsPulsed ();
					this.timing.Associate (this.pulse);
					this.timing.SetUp ();
					this.timing.ApplyTo (this.bias, this.monitor, this.pulse, this.adc);
					this.timing.ThrowOnError ();
					this.wait.SetUp ();
					this.wait.ThrowOnError ();
					// The ADC is told which channels the monitor sequence watches before
					// adc.SetUp.
					this.adc.SetMonitorChannels (monitor.Sequence.GetMonitoredChannels ());
					this.adc.SetUp ();
					this.adc.ThrowOnError ();
					this.monitor.SetUp ();
					this.monitor.ApplyTriggerCount (this.sweep.Primary.Count);
					this.monitor.ThrowOnError ();

					this.spgu.SetUp ();
					this.spgu.ThrowOnError ();

					// An abort raised during setup returns false before the queue is opened or a
					// trigger is fired.
					if (this.Aborting)
						return false;

					// The queue stays open for the whole feed and is closed in the finally block
					// even if feeding throws.
					this.Context.Cuio.OpenQueue ();
					try
					{
						return feed ();
					}
					finally
					{
						this.Context.Cuio.CloseQueue ();
					}
				}
				finally
				{
					// On an asserted error the trigger is aborted first; then the port is always
					// waited on, so outputs finish before the method exits.
					if (this.ErrorAsserted)
						this.trigger.Abort ();
					this.port.WaitForCompletion ();
					if (!this.sweep.Primary.BiasRetentive)
					{
						this.port.Stabilize ();
					}
				}
			}
			finally
			{
				// SinkData receives null on every exit path, including exceptions, after any rows
				// that Feed or StepAndFeed delivered.
				this.SinkData (null);
			}
		}

		protected override void AbortMeasurement ()
		{
			// Abort only stops the trigger; the feeding loops notice Aborting and return on their
			// own.
			this.trigger.Abort ();
		}

		protected override void WindUpMeasurement ()
		{
			// When aborting, waits in growing steps until an error is asserted or the ceiling
			// passes. With a 100 ms ceiling the sleeps are 1, 2, 4, 8, 16, 32 and 64 ms, giving
			// totals of 1, 3, 7, 15, 31, 63 and 127. The loop stops after the seventh sleep, at
			// 127 ms, unless ErrorAsserted breaks it sooner.
			if (this.Aborting)
			{
				// Example: stop sweeping power source at 2.9 V on PNA-X.
				// GPIB current sinking due to leakage cannot be stop immediately.  Add delay time to get out of PNA-X hang-up.
				// Case00031945

				TimeSpan waitDelayPeroid = TimeSpan.FromMilliseconds (waitingErrorTimeout);
				TimeSpan waitResulotion = TimeSpan.FromMilliseconds (1);
				TimeSpan totalWaitTime = TimeSpan.Zero;
				TimeSpan waitExtensionLimit = TimeSpan.FromMilliseconds (waitingErrorTimeout);
				while (totalWaitTime <= waitDelayPeroid)
				{
					System.Threading.Thread.Sleep (waitResulotion);
					totalWaitTime += waitResulotion;
					waitResulotion += waitResulotion < waitExtensionLimit ? waitResulotion : TimeSpan.Zero;
					if (this.ErrorAsserted)
						break;
				}
			}
		}

		protected override ErrorCode[] GetErrorMask ()
		{
			// An empty mask: no error code is masked for this function.
			return new ErrorCode[0];
		}

		private void Preset ()
		{
			port.Preset (this.Context);
			sweep.Preset (this.Context);
			bias.Preset (this.Context);
			pulse.Preset (this.Context);
			monitor.Preset (this.Context);
			timing.Preset (this.Context);
			adc.Preset (this.Context);
			wait.Preset (this.Context);
			spgu.Preset (this.Context);
			this.selectorRelay.Preset (this.Context);
			trigger.Preset (this.Context);
		}

		/// <summary>
		/// Writes count NaN values starting at offset, so a missing monitor reading still produces
		/// a full row.
		/// </summary>
		private void fillNan (IQualifiedDouble[] buffer, int offset, int count)
		{
			for (int i = 0; i < count; i++)
				buffer [offset + i] = new QualifiedDouble (Double.NaN);
		}

		private bool Feed ()
		{
			// Each reader gets a contiguous slice of one shared row buffer. Example: with 2 sweep,
			// 1 bias, 1 monitor and 1 NaN descriptors, the offsets are 0, 2, 3 and 4, and the
			// buffer length is 5.
			int sweepOffset = 0;
			int biasOffset = sweepOffset + this.sweepDataReader.DatumDscrs.Count;
			int monitorOffset = biasOffset + this.biasDataReader.DatumDscrs.Count;
			int nanOffset = monitorOffset + this.monitorDataReader.DatumDscrs.Count;
			IQualifiedDouble[] buffer = new IQualifiedDouble[
				this.sweepDataReader.DatumDscrs.Count +
				this.biasDataReader.DatumDscrs.Count +
				this.monitorDataReader.DatumDscrs.Count +
				this.nanDataReader.DatumDscrs.Count];

			// For a single sweep the first argument is always true; StepAndFeed passes true only
			// for its first step.
			this.trigger.Trigger (true, this.bias.CollectChannels (), this.monitor.Sequence.GetMonitoredChannels ());

			this.Context.Cuios.FlushAllQueues ();
			try
			{
				#region wait for adc to get ready
				// If the trigger reports an error before reading starts, the trigger is aborted
				// and the setup exception propagates to InvokeMeasurement.
				this.trigger.ThrowOnErrorNoClearBuffer ();
				#endregion
			}
			catch (GenericSetupException)
			{
				this.trigger.Abort ();
				throw;
			}

			this.bias.AssertDioTrigger ();
			int cycleCount = 0;
			while (true)
			{
				try
				{
					lock (this.trigger)
					{
						// case00022195, always check aborting first in case of close/abort called while reading
						// to ensure immediately return on aborting condition
						if (Aborting)
							break;

						// Break if all data is fetched.
						if (this.monitorDataReader.DataEnded)
						{
							// Once the monitor data has ended, its slice is filled with NaN. The
							// loop stops only after the primary point count has been reached, so
							// sweep and bias reads can continue until then.
							fillNan (buffer, monitorOffset, this.monitorDataReader.DatumDscrs.Count);
							if (cycleCount >= this.sweep.Primary.Count)
								break;
						}
						else if (this.monitorDataReader.Read (feedTimeout, buffer, monitorOffset) < 0)
						{
							fillNan (buffer, monitorOffset, this.monitorDataReader.DatumDscrs.Count);
							if (cycleCount >= this.sweep.Primary.Count)
								break;
						}

						// A negative result from the sweep or bias reader ends the loop at once,
						// and the row being built is not passed to SinkData.
						if (this.sweepDataReader.Read (feedTimeout, buffer, sweepOffset) < 0)
							break;
						if (this.biasDataReader.Read (feedTimeout, buffer, biasOffset) < 0)
							break;
					}

					// Read on nanDataReader is safe after either above two conditions break is true.
					this.nanDataReader.Read (buffer, nanOffset);
					this.SinkData (buffer);
					++cycleCount;
				}
				catch (TimeoutException)
				{
					// Break if all data is fetched.
					if (this.monitorDataReader.DataEnded || this.sweepDataReader.DataEnded || this.biasDataReader.DataEnded)
						break;

					// Wait until error occurs.
					if (ErrorAsserted)
						return true;
				}

				// An abort noticed here aborts the trigger and returns false. An abort noticed
				// inside the lock only breaks the loop, so the error check, trigger abort and
				// completion wait below still run, and the method returns true.
				if (this.Aborting)
				{
					this.trigger.Abort ();
					return false;
				}
			}

			try
			{
				// Error may occur anytime between output_start to output_stop command in trigger_generation!
				// ThrowOnErrorNoClearBuffer before aborting trigger!!
				this.trigger.ThrowOnErrorNoClearBuffer ();
			}
			catch (GenericSetupException)
			{
				throw;
			}
			finally
			{
				// The trigger is aborted in finally, so it stops even when the error check throws.
				this.trigger.Abort ();
			}

			#region wait until channel sweep end
			// 'elapsed time!!'
			this.port.WaitForCompletion ();
			// When the primary sweep must end at its start value, the primary setup is applied
			// again after the port completes, and errors are checked.
			if (sweep.Primary.PostOutput.Equals (PostSweepOutput.StartValue))
			{
				// Sweep channels to 1st bias voltage after complete.
				this.sweep.Primary.SetUp ();
				this.sweep.ThrowOnError ();
			}
			#endregion

			return true;
		}

		private bool StepAndFeed ()
		{
			int sweepOffset = 0;
			int biasOffset = sweepOffset + this.sweepDataReader.DatumDscrs.Count;
			int monitorOffset = biasOffset + this.biasDataReader.DatumDscrs.Count;
			int nanOffset = monitorOffset + this.monitorDataReader.DatumDscrs.Count;

			IQualifiedDouble[] buffer = new IQualifiedDouble [
				this.sweepDataReader.DatumDscrs.Count +
				this.biasDataReader.DatumDscrs.Count +
				this.monitorDataReader.DatumDscrs.Count +
				this.nanDataReader.DatumDscrs.Count];

			// Each step sets the secondary source to its next value and runs one full primary
			// sweep, using the same row layout and read loop as Feed.
			SmuSecondaryListSweepSetup target = this.sweep.Secondary.Sweep;
			// Each secondary step runs a full primary sweep. The loop stops before the next step
			// once an error is asserted or the run is aborted.
			for (int step = 0, stepCount = target.Count; step < stepCount && !this.ErrorAsserted && !this.Aborting; step++)
			{
				// Reset read() on data readers.
				this.monitorDataReader.ClearDataEnded ();
				// DataEnded flags from the previous step are cleared; otherwise the monitor branch
				// would fill NaN and the timeout handler would stop the new step at once.
				this.sweepDataReader.ClearDataEnded ();
				this.biasDataReader.ClearDataEnded ();

				#region generate repetitive sweep trigger
				target.Step (step);
				// Only the first step passes true to Trigger; later steps retrigger with the same
				// bias and monitor channels.
				trigger.Trigger (step == 0, this.bias.CollectChannels (), this.monitor.Sequence.GetMonitoredChannels ());
				Context.Cuios.FlushAllQueues ();

				try
				{
					#region wait for adc to get ready
					trigger.ThrowOnErrorNoClearBuffer ();
					#endregion
				}
				catch (GenericSetupException)
				{
					this.trigger.Abort ();
					throw;
				}
				#endregion

				this.bias.AssertDioTrigger ();
				// The row count restarts at each step, so each step is judged against the primary
				// point count alone.
				int cycleCount = 0;
				while (true)
				{
					try
					{
						lock (this.trigger)
						{
							// case00022195, always check aborting first in case of close/abort called while reading
							// to ensure immediately return on aborting condition
							if (Aborting)
								break;

							// Break if all data is fetched.
							if (this.monitorDataReader.DataEnded)
							{
								fillNan (buffer, monitorOffset, this.monitorDataReader.DatumDscrs.Count);
								if (cycleCount >= this.sweep.Primary.Count)
									break;
							}
							else if (this.monitorDataReader.Read (feedTimeout, buffer, monitorOffset) < 0)
							{
								fillNan (buffer, monitorOffset, this.monitorDataReader.DatumDscrs.Count);
								if (cycleCount >= this.sweep.Primary.Count)
									break;
							}

							if (this.sweepDataReader.Read (feedTimeout, buffer, sweepOffset) < 0)
								break;
							if (this.biasDataReader.Read (feedTimeout, buffer, biasOffset) < 0)
								break;
						}

						// Read on nanDataReader is safe after either above two conditions break is true.
						this.nanDataReader.Read (buffer, nanOffset);
						this.SinkData (buffer);
						++cycleCount;
					}
					catch (TimeoutException)
					{
						// Break if all data is fetched.
						if (this.monitorDataReader.DataEnded || this.sweepDataReader.DataEnded || this.biasDataReader.DataEnded)
							break;
						// An asserted error after a timeout returns true at once, skipping the
						// remaining steps and this step's trigger abort and completion wait.
						if (ErrorAsserted)
							return true;
					}

					if (this.Aborting)
					{
						this.trigger.Abort ();
						return false;
					}
				}

				try
				{
					// Error may occur anytime between output_start to output_stop command in trigger_generation!
					// ThrowOnErrorNoClearBuffer before aborting trigger!!
					this.trigger.ThrowOnErrorNoClearBuffer ();
				}
				catch (GenericSetupException)
				{
					throw;
				}
				finally
				{
					// The trigger is aborted after every step, so the next step's Trigger call
					// starts from a stopped trigger.
					this.trigger.Abort ();
				}

				#region wait until channel sweep end
				// 'elapsed time!!'
				this.port.WaitForCompletion ();
				// The start-value restore runs after each step, not only after the last one.
				if (sweep.Primary.PostOutput.Equals (PostSweepOutput.StartValue))
				{
					// Sweep channels to 1st bias voltage after complete.
					this.sweep.Primary.SetUp ();
					this.sweep.ThrowOnError ();
				}
				#endregion
			}
			return true;
		}

		private void WaitForSpguCompletion ()
		{
			// Polls in 100 ms slices until WaitForIssue succeeds or the run aborts. An asserted
			// error returns instead, and the result is the same for the caller.
			while (true)
			{
				if (Aborting)
					break;
				else if (ErrorAsserted)
					return;
				else if (Context.Cuio.WaitForIssue (TimeSpan.FromMilliseconds (waitingErrorTimeout)))
					break;
			}
		}

		private void SecureDataReaders ()
		{
			// If any one reader is missing, all four are rebuilt from the primary sweep's
			// first-sweep data, replacing readers that already exist.
			if (this.sweepDataReader == null || this.biasDataReader == null || this.monitorDataReader == null || this.nanDataReader == null)
			{
				DatumDescriptorSet selection = new DatumDescriptorSet ();
				this.sweep.Primary.CollectFirstSweepData (selection);
				this.CreateDataReaders (selection);
			}
		}

		private void CreateDataReaders (DatumDescriptorSet selection)
		{
			// Source ranges are confined before readers are created.
			this.sweep.ConfineSourceRange ();
			this.bias.ConfineSourceRange ();

			// The monitor chooses first from the full selection. Sweep and bias then both receive
			// the selection minus the monitor's picks.
			this.monitorDataReader = this.monitor.SelectData (selection);
			DatumDescriptorSet selection2 = selection.Clone ();
			selection2.Remove (this.monitorDataReader.DatumDscrs);
			this.sweepDataReader = this.sweep.SelectData (selection2);
			this.biasDataReader = this.bias.SelectData (selection2);

			DatumDescriptorSet otherSelection = new DatumDescriptorSet ();
			// Descriptors claimed by no reader go to the NaN generator. Example: for {A, B, C}, if
			// the monitor takes A and the sweep takes B, then C is reported as NaN.
			for (int i = 0; i < selection.Count; i++)
			{
				DatumDescriptor dscr = selection [i];
				if (this.monitorDataReader.DatumDscrs.IndexOf (dscr) < 0
					&& this.biasDataReader.DatumDscrs.IndexOf (dscr) < 0
					&& this.sweepDataReader.DatumDscrs.IndexOf (dscr) < 0)
					otherSelection.Add (dscr);
			}
			this.nanDataReader = new NanDataGeneratorSet (otherSelection);
		}

		private void Collect (DatumDescriptorSet buffer, IChannelDataReader reader)
		{
			// Cloned descriptors are added. A duplicate name makes Add throw ArgumentException,
			// which is turned into DuplicateDataNameException carrying that name.
			DatumDescriptorSet toBeAdded = reader.CloneDatumDscrs ();
			for (int i = 0; i < toBeAdded.Count; i++)
			{
				try
				{
					buffer.Add (toBeAdded [i]);
				}
				catch (ArgumentException)
				{
					throw new DuplicateDataNameException (toBeAdded [i].Name);
				}
			}
		}

		private void Collect (DatumDescriptorSet buffer, NanDataGeneratorSet reader)
		{
			// Same as the overload above, for the NaN generator, which has no channel reader
			// interface.
			DatumDescriptorSet toBeAdded = reader.CloneDatumDscrs ();
			for (int i = 0; i < toBeAdded.Count; i++)
			{
				try
				{
					buffer.Add (toBeAdded [i]);
				}
				catch (ArgumentException)
				{
					throw new DuplicateDataNameException (toBeAdded [i].Name);
				}
			}
		}

		// delegate & function
		private delegate bool FeedingMethod ();

		protected IvListSweepMonitorSetup.Modes SwitchMonitorMode ()
		{
			// Pulsed mode is chosen when the primary sweep is pulse-sourced, or when the secondary
			// sweep is both enabled and pulsed.
			if (this.sweep.Primary.InPulseSourced)
				this.monitor.Mode = IvListSweepMonitorSetup.Modes.IVPulsed;
			else if (this.sweep.Secondary.Sweep.Enabled && this.sweep.Secondary.Sweep.Pulsed)
				this.monitor.Mode = IvListSweepMonitorSetup.Modes.IVPulsed;
			else
			{

				// Scan all monitors.
				BiasSetupSequence smuIvBiasSequence = bias.Sequence;
				// Any single multi-channel pulsed SMU bias switches the monitor to pulsed mode;
				// other sequence entries are skipped by the as cast.
				for (int i = 0; i < smuIvBiasSequence.Count; ++i)
				{
					SmuIvBiasSetup smuIvBias = smuIvBiasSequence [i] as SmuIvBiasSetup;
					if (smuIvBias != null && smuIvBias.Bias.MultiChannelPulsed)
					{
						this.monitor.Mode = IvListSweepMonitorSetup.Modes.IVPulsed;
						return this.monitor.Mode;
					}
				}

				// DC mode is used only when no sweep or bias setup is pulsed.
				this.monitor.Mode = IvListSweepMonitorSetup.Modes.IVDc;
			}

			return this.monitor.Mode;
		}

		private bool IsPulsed ()
		{
			// Valid only after SwitchMonitorMode has set the mode for the current run.
			return this.monitor.Mode == IvListSweepMonitorSetup.Modes.IVPulsed;
		}

		// return max duration in current range, refer to Table 9-3 in PRM.
		void getPrimaryMaxDuration (double dPeriod, ref double dVDurationMax, ref double dIDurationMax)
		{
			// Only pulse-sourced primary entries narrow the limits. The ref values only ever
			// decrease, so the caller's starting values act as upper bounds.
			SmuIvListSweepSetupSequence smuIVSetupSequence = this.sweep.Primary.Sequence;
			for (int i = 0; i < smuIVSetupSequence.Count; i++)
			{
				if (smuIVSetupSequence [i].Sweep.PulseSourced)
				{
					// bounded by maximum pulse width
					double dMaxDuration = SmuPulseTimingTraits.VirtualSmu.Duration.MaxValue;
					double dVoltAbs = 0;
					double dCurrAbs = 0;

					// A compound entry is treated as a current source: the largest absolute value
					// in Sources[0] is its current, and the compliance is its voltage. The other
					// branch swaps these roles and narrows the voltage limit.
					if (smuIVSetupSequence [i].Effective == SmuIvListSweepSetup.SetupSwitch.Compound)
					{
						#region search compliance and voltage abs
						// Get bias setup max value
						for (int j = 0; j < smuIVSetupSequence [i].Sweep.Sources.Depth; j++)
							if (dCurrAbs < Math.Abs (smuIVSetupSequence [i].Sweep.Sources [0] [j]))
								dCurrAbs = Math.Abs (smuIVSetupSequence [i].Sweep.Sources [0] [j]);
						// Get compliance setup
						dVoltAbs = Math.Abs (smuIVSetupSequence[i].Sweep.Compliance.Value);
						#endregion
						//get maxDuration for current range, see Table 9-3 Maximum SMU Pulse Widths for Compound Source SMU Modules.
						dMaxDuration = Math.Min (dMaxDuration, SmuPulseTimingTraits.VirtualSmu.Duration.GetMaxDurationForCurr (dCurrAbs, dVoltAbs));
						// The period cap applies only when the table lookup returned something
						// below the maximum. Example: with a 10 ms period and a 1 ms table value,
						// the limit becomes min(1 ms, 0.25 ms) = 0.25 ms.
						if (dMaxDuration != SmuPulseTimingTraits.VirtualSmu.Duration.MaxValue)
							dMaxDuration = Math.Min (dMaxDuration, dPeriod * 0.025);
						
						dIDurationMax = Math.Min (dIDurationMax, dMaxDuration);
					} else {
						#region search compliance and voltage abs
						// Get bias setup max value
						for (int j = 0; j < smuIVSetupSequence [i].Sweep.Sources.Depth; j++)
							if (dVoltAbs < Math.Abs (smuIVSetupSequence[i].Sweep.Sources[0] [j]))
								dVoltAbs = Math.Abs (smuIVSetupSequence[i].Sweep.Sources[0] [j]);
						// Get compliance setup
						dCurrAbs = Math.Abs (smuIVSetupSequence[i].Sweep.Compliance.Value);
						#endregion
						//get maxDuration for current range, see Table 9-3 Maximum SMU Pulse Widths for Compound Source SMU Modules.
						dMaxDuration = Math.Min (dMaxDuration, SmuPulseTimingTraits.VirtualSmu.Duration.GetMaxDurationForVolt (dVoltAbs, dCurrAbs));
						// Same cap as the current branch; the result narrows only the
						// voltage-pulse limit.
						if (dMaxDuration != SmuPulseTimingTraits.VirtualSmu.Duration.MaxValue)
							dMaxDuration = Math.Min (dMaxDuration, dPeriod * 0.025);
						
						dVDurationMax = Math.Min (dVDurationMax, dMaxDuration);
					}
				}
			}
		}

		// return max duration in current range, refer to Table 9-3 in PRM.
		void getSecondaryMaxDuration (double dPeriod, ref double dVDurationMax, ref double dIDurationMax)
		{
			// Acts only when the secondary sweep is enabled and pulsed, and it derives one limit
			// from the secondary sweep's sources and compliance.
			SecondaryIvListSweepSetup secondary = this.sweep.Secondary;
			double dMaxDuration = SmuPulseTimingTraits.VirtualSmu.Duration.MaxValue;

			if (secondary.Sweep.Enabled && secondary.Sweep.Pulsed)
			{
				double dVoltAbs = 0;
				double dCurrAbs = 0;
				if (secondary.Effective == SecondaryIvListSweepSetup.SetupSwitch.Compound)
				{
					#region search compliance and voltage abs
					// Get bias setup max value
					for (int j = 0; j < secondary.Sweep.Sources.Depth; j++)
						if (dCurrAbs < Math.Abs (secondary.Sweep.Sources [0] [j]))
							dCurrAbs = Math.Abs (secondary.Sweep.Sources [0] [j]);
					// Get compliance setup
					dVoltAbs = Math.Abs (secondary.Sweep.Compliance.Value);
					#endregion
					//get maxDuration for current range, see Table 9-3 Maximum SMU Pulse Widths for Compound Source SMU Modules.
					dMaxDuration = Math.Min (dMaxDuration, SmuPulseTimingTraits.VirtualSmu.Duration.GetMaxDurationForCurr (dCurrAbs, dVoltAbs));
					// A table value equal to the maximum leaves the period out of the limit.
					if (dMaxDuration != SmuPulseTimingTraits.VirtualSmu.Duration.MaxValue)
						dMaxDuration = Math.Min (dMaxDuration, dPeriod * 0.025);
						
					dIDurationMax = Math.Min (dIDurationMax, dMaxDuration);
				} else {
					#region search compliance and voltage abs
					// Get bias setup max value
					for (int j = 0; j < secondary.Sweep.Sources.Depth; j++)
						if (dVoltAbs < Math.Abs (secondary.Sweep.Sources [0] [j]))
							dVoltAbs = Math.Abs (secondary.Sweep.Sources [0] [j]);
					// Get compliance setup
					dCurrAbs = Math.Abs (secondary.Sweep.Compliance.Value);
					#endregion
					//get maxDuration for current range, see Table 9-3 Maximum SMU Pulse Widths for Compound Source SMU Modules.
					dMaxDuration = Math.Min (dMaxDuration, SmuPulseTimingTraits.VirtualSmu.Duration.GetMaxDurationForVolt (dVoltAbs, dCurrAbs));
					if (dMaxDuration != SmuPulseTimingTraits.VirtualSmu.Duration.MaxValue)
						dMaxDuration = Math.Min (dMaxDuration, dPeriod * 0.025);
						
					dVDurationMax = Math.Min (dVDurationMax, dMaxDuration);
				}
			}
		}

		// return max duration in current range, refer to Table 9-3 in PRM.
		void getBiasMaxDuration (double dPeriod, ref double dVDurationMax, ref double dIDurationMax)
		{
			// Scan all bias setups
			for (int i = 0; i < this.bias.Sequence.Count; i++)
			{
				// Only SMU bias entries with pulsed bias are checked. Each has a single source
				// value, so no search over a sweep list is needed.
				SmuIvBiasSetup smuIvBias = this.bias.Sequence [i] as SmuIvBiasSetup;
				if (smuIvBias != null && smuIvBias.Bias.Pulsed)
				{
					// bounded by maximum pulse width
					double dMaxDuration = SmuPulseTimingTraits.VirtualSmu.Duration.MaxValue;
					double dVoltAbs = 0;
					double dCurrAbs = 0;

					// Compound entries narrow the current-pulse limit; all other entries narrow
					// the voltage-pulse limit.
					if (smuIvBias.Effective == SmuIvBiasSetup.SetupSwitch.Compound)
					{
						dCurrAbs = Math.Abs (smuIvBias.Bias.Source.Value);
						// Get compliance setup
						dVoltAbs = Math.Abs (smuIvBias.Bias.Compliance.Value);
						//get maxDuration for current range, see Table 9-3 Maximum SMU Pulse Widths for Compound Source SMU Modules.
						dMaxDuration = Math.Min (dMaxDuration, SmuPulseTimingTraits.VirtualSmu.Duration.GetMaxDurationForCurr (dCurrAbs, dVoltAbs));						
						if (dMaxDuration != SmuPulseTimingTraits.VirtualSmu.Duration.MaxValue)
							dMaxDuration = Math.Min (dMaxDuration, dPeriod * 0.025);
						
						dIDurationMax = Math.Min (dIDurationMax, dMaxDuration);
					} else {
						dVoltAbs = Math.Abs (smuIvBias.Bias.Source.Value);
						// Get compliance setup
						dCurrAbs = Math.Abs (smuIvBias.Bias.Compliance.Value);
						dMaxDuration = Math.Min (dMaxDuration, SmuPulseTimingTraits.VirtualSmu.Duration.GetMaxDurationForVolt (dVoltAbs, dCurrAbs));
						// A non-maximum table value is also capped at 2.5% of the pulse period, as
						// in the sweep helpers.
						if (dMaxDuration != SmuPulseTimingTraits.VirtualSmu.Duration.MaxValue)
							dMaxDuration = Math.Min (dMaxDuration, dPeriod * 0.025);
						
						dVDurationMax = Math.Min (dVDurationMax, dMaxDuration);
					}
				}
			}
		}

		private void InspectPulseDutyCycle ()
		{
			// Only pulsed mode needs duty-cycle limits, so this depends on SwitchMonitorMode
			// having run.
			if (this.monitor.Mode != IvListSweepMonitorSetup.Modes.IVPulsed) {
				return;
			}

			// The aperture and peak timing checks run here before pulse.SetUp; InvokeMeasurement
			// repeats them after pulse.SetUp when pulsed.
			SmuPulseApertureTimingInspector.Inspect (this.Context, this.adc.HsAdc,
				this.pulse);
			SmuPulsePeakTimingInspector.Inspect (this.Context, this.pulse);

			// Case00028590 add start.
			// Inspect if pulse widths are valid setting or not with maximum pulse width
			// 'Refer to PRM Table 9-3 Maximum SMU Pulse Widths'
			double dVPulseDurationMax = Math.Min (SmuPulseTimingTraits.VirtualSmu.Duration.MaxValue, pulse.Period.Value);
			double dIPulseDurationMax = Math.Min (SmuPulseTimingTraits.VirtualSmu.Duration.MaxValue, pulse.Period.Value);

			// 1. Primary sweep
			//    Primary sweep pulse width to check
			getPrimaryMaxDuration (pulse.Period.Value, ref dVPulseDurationMax, ref dIPulseDurationMax);

			// 2. Secondary sweep
			//    Secondary sweeep pulse width to check
			getSecondaryMaxDuration (pulse.Period.Value, ref dVPulseDurationMax, ref dIPulseDurationMax);

			// 3. Bias setups
			//    Bias sweeep pulse width to check
			getBiasMaxDuration (pulse.Period.Value, ref dVPulseDurationMax, ref dIPulseDurationMax);
			// Case00028590 add end.

			// 4. Pulse setups
			// Inspect if pulse widths are valid setting or not
			SmuIvPulseChannelSetupSequence pulseSmuSequence = this.pulse.Sequence;
			// The widest compound pulse is tested against the current limit, and the widest pulse
			// of any other entry against the voltage limit.
			double pulseVoltDurationAbs = 0;
			double pulseCurrDurationAbs = 0;
			for (int i = 0; i < pulseSmuSequence.Count; i++)
			{
				if (pulseSmuSequence [i].Effective == SmuIvPulseChannelSetup.SetupSwitch.Compound)
				{
					if (pulseCurrDurationAbs < pulseSmuSequence [i].Pulse.Duration.Value)
						pulseCurrDurationAbs = pulseSmuSequence [i].Pulse.Duration.Value;
				}
				else
				{
					if (pulseVoltDurationAbs < pulseSmuSequence[i].Pulse.Duration.Value)
						pulseVoltDurationAbs = pulseSmuSequence[i].Pulse.Duration.Value;
				}
			}
			
			// Each exception reports the allowed range, from the hardware minimum to the derived
			// limit. Example: a 0.3 ms voltage pulse against a 0.25 ms limit throws.
			if (pulseVoltDurationAbs > dVPulseDurationMax)
				throw new SmuVPulseWidthOutOfRangeException (SmuPulseTimingTraits.VirtualSmu.Duration.MinValue, dVPulseDurationMax);

			if (pulseCurrDurationAbs > dIPulseDurationMax)
				throw new SmuIPulseWidthOutOfRangeException (SmuPulseTimingTraits.VirtualSmu.Duration.MinValue, dIPulseDurationMax);
		}
	}
}
