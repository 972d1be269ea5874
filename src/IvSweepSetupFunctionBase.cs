using System;
using System.Threading;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using TimeoutException = Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException;
using VirtualSmu = Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics.SmuPulseTimingTraits.VirtualSmu;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions
{
    /// <summary>Implements functionalities needed to carry out the IV sweep measurement.</summary>
    public
  abstract class IvSweepSetupFunctionBase
        : MeasurementFunction, IIvSweepSetupFunction
    {
        /// <summary>Implements delegate type.</summary>
        delegate Boolean FeedingMethod();

        /// <summary>Feeding time-out (ms).</summary>
        const Int32 feedTimeout = 3 * 1000;    // ms

        /// <summary>Waiting error time-out (ms).</summary>
        const Int32 waitingErrorTimeout = 100; // ms


        /// <summary>Reference to the output port setup object.</summary>
        protected MultiChannelPortSetup port;

        /// <summary>Reference to the DC-IV source setup object.</summary>
        protected IvSweepSourceSetup sweep;

        /// <summary>Reference to the multi-channel bias setup chain object.</summary>
        protected MultiChannelBiasSetup bias;

        /// <summary>Reference to the SMU IV pulse setup object.</summary>
        protected SmuIvPulseSetup pulse;

        /// <summary>Reference to the DC-IV monitor setup object.</summary>
        protected IvSweepMonitorSetup monitor;

        /// <summary>Reference to the DC-IV timing setup object.</summary>
        protected IvSweepTimingSetup timing;

        /// <summary>Reference to the common ADC setup object.</summary>
        protected AdcSetup adc;

        /// <summary>Reference to the wait time setup object.</summary>
        protected WaitTimeSetup wait;

        /// <summary>Reference to the multi-channel SPGU setup chain object.</summary>
        protected MultiChannelSpguSetupStub spgu;

        /// <summary>Reference to the selector relay setup chain object.</summary>
        protected SelectorSemiconductorRelaySetupStub selectorRelay;

        /// <summary>Reference to internal trigger instance.</summary>
        InternalTrigger trigger;

        /// <summary>Reference to measured value data reader for sweep channels.</summary>
        IChannelDataReader sweepDataReader;

        /// <summary>Reference to measured value data reader for bias channels.</summary>
        IChannelDataReader biasDataReader;

        /// <summary>Reference to monitored value data reader for monitor channel.</summary>
        IChannelDataReader monitorDataReader;

        /// <summary>Reference to NaN data generator.</summary>
        NanDataGeneratorSet nanDataReader;


        #region constructor / copy constructor

        /// <summary>
        /// Initializes a new instance with the specified context object
        /// and setup objects.
        /// </summary>
        /// <param name="context">Reference to a context object.</param>
        /// <param name="port">Reference to an output port setup object.</param>
        /// <param name="sweep">Reference to a sweep source setup object.</param>
        /// <param name="bias">Reference to a bias setup chain object.</param>
        /// <param name="pulse">Reference to an SMU pulse setup object.</param>
        /// <param name="monitor">Reference to a monitor setup object.</param>
        /// <param name="timing">Reference to a sweep timing setup object.</param>
        /// <param name="adc">Reference to an ADC setup object.</param>
        /// <param name="wait">Reference to a wait time setup object.</param>
        /// <param name="spgu">Reference to a SPGU connection setup chain object.</param>
        /// <param name="selectorRelay">Reference to a selector relay setup chain object.</param>
        protected
  IvSweepSetupFunctionBase(
            ISetupContext context,
            MultiChannelPortSetup port,
            IvSweepSourceSetup sweep,
            MultiChannelBiasSetup bias,
            SmuIvPulseSetup pulse,
            IvSweepMonitorSetup monitor,
            IvSweepTimingSetup timing,
            AdcSetup adc,
            WaitTimeSetup wait,
            MultiChannelSpguSetupStub spgu,
            SelectorSemiconductorRelaySetupStub selectorRelay
        )
            : base(context)
        {
            Throw.ForNullArgs(
                port,
                sweep,
                bias,
                pulse,
                monitor,
                timing,
                adc,
                wait,
                spgu,
                selectorRelay
            );
            (this.port = port).Preset(context);
            (this.sweep = sweep).Preset(context);
            (this.bias = bias).Preset(context);
            (this.pulse = pulse).Preset(context);
            (this.monitor = monitor).Preset(context);
            (this.timing = timing).Preset(context);
            (this.adc = adc).Preset(context);
            (this.wait = wait).Preset(context);
            (this.spgu = spgu).Preset(context);
            (this.selectorRelay = selectorRelay).Preset(context);
            // Readers start empty and are built lazily by SelectData, GetData or the first
            // measurement.
            trigger = new InternalTrigger(context);
            sweepDataReader = null;
            biasDataReader = null;
            monitorDataReader = null;
            nanDataReader = null;
        }

        /// <summary>Initializes a copy instance of the specified object.</summary>
        /// <param name="x">
        /// Another instance of <see cref="IvSweepSetupFunctionBase"/> from which
        /// to copy.
        /// </param>
        protected
  IvSweepSetupFunctionBase(IvSweepSetupFunctionBase x)
            : base(x)
        {
            // The copy clones every setup but builds a new trigger and no readers. These are
            // recreated on first use through SecureDataReaders.
            port = (MultiChannelPortSetup)x.port.Clone();
            sweep = (IvSweepSourceSetup)x.sweep.Clone();
            bias = (MultiChannelBiasSetup)x.bias.Clone();
            pulse = (SmuIvPulseSetup)x.pulse.Clone();
            monitor = (IvSweepMonitorSetup)x.monitor.Clone();
            timing = (IvSweepTimingSetup)x.timing.Clone();
            adc = (AdcSetup)x.adc.Clone();
            wait = (WaitTimeSetup)x.wait.Clone();
            spgu = (MultiChannelSpguSetupStub)x.spgu.Clone();
            selectorRelay = (SelectorSemiconductorRelaySetupStub)
                x.selectorRelay.Clone();
            trigger = new InternalTrigger(Context);
            sweepDataReader = null;
            biasDataReader = null;
            monitorDataReader = null;
            nanDataReader = null;
        }
        #endregion

        #region virtuals: IIvSweepSetupFunction
        IMultiChannelPortSetup IIvSweepSetupFunction.Port
        {
            get { return port; }
        }

        /// <summary>
        /// <para>Returns the <see cref="IIvSweepSetupFunction.Port"/> as an
        /// instance of <see cref="MultiChannelPortSetup"/>.</para>
        /// </summary>
        public MultiChannelPortSetup Port
        {
            get { return port; }
        }

        IIvSweepSourceSetup IIvSweepSetupFunction.Sweep
        {
            get { return sweep; }
        }

        /// <summary>
        /// <para>Returns the <see cref="IIvSweepSetupFunction.Sweep"/> as an
        /// instance of <see cref="IvSweepSourceSetup"/>.</para>
        /// </summary>
        public IvSweepSourceSetup Sweep
        {
            get { return sweep; }
        }

        IMultiChannelBiasSetup IIvSweepSetupFunction.Bias
        {
            get { return bias; }
        }

        /// <summary>
        /// <para>Returns the <see cref="IIvSweepSetupFunction.Bias"/> as an
        /// instance of <see cref="MultiChannelBiasSetup"/>.</para>
        /// </summary>
        public MultiChannelBiasSetup Bias
        {
            get { return bias; }
        }

        ISmuIvPulseSetup IIvSweepSetupFunction.Pulse
        {
            get { return pulse; }
        }

        /// <summary>
        /// <para>Returns the <see cref="IIvSweepSetupFunction.Pulse"/> as an
        /// instance of <see cref="SmuIvPulseSetup"/>.</para>
        /// </summary>
        public SmuIvPulseSetup Pulse
        {
            get { return pulse; }
        }

        IIvSweepMonitorSetup IIvSweepSetupFunction.Monitor
        {
            get { return monitor; }
        }

        /// <summary>
        /// <para>Returns the <see cref="IIvSweepSetupFunction.Monitor"/> as an
        /// instance of <see cref="IvSweepMonitorSetup"/>.</para>
        /// </summary>
        public IvSweepMonitorSetup Monitor
        {
            get { return monitor; }
        }

        IIvSweepTimingSetup IIvSweepSetupFunction.Timing
        {
            get { return timing; }
        }

        /// <summary>
        /// <para>Returns the <see cref="IIvSweepSetupFunction.Timing"/> as an
        /// instance of <see cref="IvSweepTimingSetup"/>.</para>
        /// </summary>
        public IvSweepTimingSetup Timing
        {
            get { return timing; }
        }

        IAdcSetup IIvSweepSetupFunction.Adc
        {
            get { return adc; }
        }

        /// <summary>
        /// <para>Returns the <see cref="IIvSweepSetupFunction.Adc"/> as an
        /// instance of <see cref="AdcSetup"/>.</para>
        /// </summary>
        public AdcSetup Adc
        {
            get { return adc; }
        }

        IWaitTimeSetup IIvSweepSetupFunction.Wait
        {
            get { return wait; }
        }

        /// <summary>
        /// <para>Returns the <see cref="IIvSweepSetupFunction.Wait"/> as an
        /// instance of <see cref="WaitTimeSetup"/>.</para>
        /// </summary>
        public WaitTimeSetup Wait
        {
            get { return wait; }
        }

        IMultiChannelSpguSetup IIvSweepSetupFunction.Spgu
        {
            get { return spgu; }
        }

        /// <summary>
        /// <para>Returns the <see cref="IIvSweepSetupFunction.Spgu"/> as an
        /// instance of <see cref="MultiChannelSpguSetupStub"/>.</para>
        /// </summary>
        public MultiChannelSpguSetupStub Spgu
        {
            get { return spgu; }
        }

        ISelectorSemiconductorRelaySetup IIvSweepSetupFunction.SelectorRelay
        {
            get { return selectorRelay; }
        }

        /// <summary>
        /// <para>Returns the <see cref="IIvSweepSetupFunction.SelectorRelay"/> as
        /// an instance of <see cref="SelectorSemiconductorRelaySetupStub"/>.</para>
        /// </summary>
        public SelectorSemiconductorRelaySetupStub SelectorRelay
        {
            get { return selectorRelay; }
        }
        #endregion

        #region overrides: MeasurementFunction
        /// <summary>Gets back to the default states.</summary>
        public override void Preset(ISetupContext context)
        {
            base.Preset(context);
            Preset();
        }

        /// <summary>
        /// Inspects if all setups in the chain hold collectively consistent values
        /// and throws <see cref="SetupException"/> or its derivatives if any.
        /// </summary>
        public void InspectSetups()
        {
            sweep.Inspect();
            bias.Inspect();
        }

        /// <summary>Collects the descriptors of all measured value data items.</summary>
        /// <returns>
        /// A collective descriptor set object owning descriptors of
        /// all measured value data items.
        /// </returns>
        public override DatumDescriptorSet CollectData()
        {
            DatumDescriptorSet bufferOut = new DatumDescriptorSet();
            sweep.CollectData(bufferOut);
            bias.CollectData(bufferOut);
            monitor.CollectTimeStampData(bufferOut);
            return bufferOut;
        }

        /// <summary>Selects data items to be sent to the SPA.</summary>
        /// <param name="selection">
        /// A set of descriptors of data items to be sent.
        /// </param>
        public override void SelectData(DatumDescriptorSet selection)
        {
            Verify.NotNull(selection);
            CreateDataReaders(selection);
        }

        /// <summary>
        /// Returns the descriptors of the data items that the data readers deliver,
        /// creating the default data readers first if needed.
        /// </summary>
        /// <returns>The collective descriptor set.</returns>
        public override DatumDescriptorSet GetData()
        {
            SecureDataReaders();
            DatumDescriptorSet buffer = new DatumDescriptorSet();
            if (sweepDataReader != null)
                Collect(buffer, sweepDataReader);
            if (biasDataReader != null)
                Collect(buffer, biasDataReader);
            if (monitorDataReader != null)
                Collect(buffer, monitorDataReader);
            if (nanDataReader != null)
                Collect(buffer, nanDataReader);
            return buffer;
        }

        /// <summary>Gets the total number of iterations in a measurement.</summary>
        /// <remarks>
        /// Returns the number of steps of the secondary sweep if any,
        /// zero otherwise.
        /// </remarks>
        public override int Var2Count
        {
            get
            {
                // Zero means that no secondary sweep iterations happen.
                return sweep.Secondary.Sweep.Enabled
                    ? sweep.Secondary.Sweep.Count
                    : 0
                ;
            }
        }

        /// <summary>
        /// Implements the measurement operation.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the measurement completes; <c>false</c>
        /// if the measurement is aborted.
        /// </returns>
        protected override bool InvokeMeasurement()
        {
            try
            {
                // The choice is made once per run: a stepped loop when the secondary sweep is
                // enabled, a single primary run otherwise.
                FeedingMethod FeedDataItems =
                    sweep.Secondary.Sweep.Enabled
                    ? new FeedingMethod(StepAndFeed)
                    : new FeedingMethod(Feed)
                ;
                // The readers must exist before Feed or StepAndFeed runs, because both read their
                // DatumDscrs counts without checking for null.
                SecureDataReaders();
                SwitchMonitorMode();
                // ---
                Context.Cuios.ClearAllErrors();
                Context.Cuios.ClearAllBuffers();
                port.SetUp();
                // With bias retention the port holds its outputs after the sweep, so Stabilize is
                // skipped in the finally block below.
                if ( sweep.Primary.BiasRetentive )
                    port.Retain();
                // ---
                try
                {
                    CurrentComplianceTable ccTable = new CurrentComplianceTable();
                    // ---
                    selectorRelay.SetUp();
                    selectorRelay.ThrowOnError();
                    InspectPulseDutyCycle();
                    pulse.SetUp();
                    pulse.ThrowOnError();
                    bias.SetUp();
                    bias.ApplyTriggerCount(sweep.Primary.TriggerCount);
                    bias.ThrowOnError();
                    sweep.SetUp();
                    sweep.ThrowOnError();
                    timing.SetUp();
                    timing.ApplyTo(bias, monitor, pulse, adc);
                    timing.ThrowOnError();
                    wait.SetUp();
                    wait.ThrowOnError();
                    adc.SetMonitorChannels(
                        monitor.Sequence.GetMonitoredChannels()
                    );
                    adc.SetUp();
                    adc.ThrowOnError();
                    monitor.SetUp();
                    monitor.ApplyTriggerCount(sweep.Primary.TriggerCount);
                    monitor.ThrowOnError();
                    sweep.CollectCurrentCompliance(ccTable);
                    bias.CollectCurrentCompliance(ccTable);
                    monitor.FixUpImRanging(ccTable);
                    monitor.ThrowOnError();
                    spgu.SetUp();
                    spgu.ThrowOnError();
                    // ---
                    if ( Aborting )
                        return false;
                    Context.Cuio.OpenQueue();
                    // The queue is closed even if feeding throws, so later commands are not left
                    // in an open queue.
                    try { return FeedDataItems(); }
                    finally { Context.Cuio.CloseQueue(); }
                    // ---
                }
                finally
                {
                    // Whatever happens, the code waits for the port to finish. The outputs are
                    // stabilized unless bias retention is on.
                    port.WaitForCompletion();
                    if ( !sweep.Primary.BiasRetentive )
                        port.Stabilize();
                }
                // ---
            }
            finally
            {
                // SinkData(null) runs on every exit path, including exceptions, as the end-of-data
                // marker for the consumer.
                SinkData(null);
            }
        }

        /// <summary>
        /// Implements operation to be executed when <i>abort</i> is called.
        /// </summary>
        /// <remarks>
        /// Derived classes should implement their own respond to <i>abort</i>
        /// in this method.
        /// </remarks>
        protected override void AbortMeasurement()
        {
            // Abort takes the same lock the feed loops hold while reading. The trigger therefore
            // never aborts in the middle of one row's read.
            lock ( trigger )
                trigger.Abort();
        }

        /// <summary>
        /// Implements operation to be executed after a measurement is aborted.
        /// </summary>
        protected override void WindUpMeasurement()
        {
            if ( Aborting )
            {
                // After an abort, the code polls up to about 100 ms for the instrument to assert
                // its error. The sleep doubles each time (1, 2, 4 … 64 ms) until it reaches the
                // timeout and then stops growing. It exits early once an error is seen.
                TimeSpan timeToWait = TimeSpan.FromMilliseconds(waitingErrorTimeout);
                TimeSpan time = TimeSpan.FromMilliseconds(1);
                TimeSpan elapse = TimeSpan.Zero;
                while ( elapse <= timeToWait )
                {
                    Thread.Sleep(time);
                    elapse += time;
                    time += time < timeToWait ? time : TimeSpan.Zero;
                    // ---
                    if ( ErrorAsserted )
                        break;
                }
            }
        }

        /// <summary>Returns a set of error codes to be masked off in the query.</summary>
        /// <returns>
        /// An array of error codes to be masked off.
        /// </returns>
        protected override ErrorCode[] GetErrorMask()
        {
            return new ErrorCode[0];
        }
        #endregion

        #region privates
        void Preset()
        {
            port.Preset(Context);
            sweep.Preset(Context);
            bias.Preset(Context);
            pulse.Preset(Context);
            monitor.Preset(Context);
            timing.Preset(Context);
            adc.Preset(Context);
            wait.Preset(Context);
            spgu.Preset(Context);
            selectorRelay.Preset(Context);
            trigger.Preset(Context);
        }

        void fillNan(IQualifiedDouble[] buffer, Int32 offset, Int32 count)
        {
            for ( Int32 i = 0; i < count; i++ )
                buffer[offset + i] = new QualifiedDouble(Double.NaN);
        }

        /// <summary>Implement process for single measurement case.</summary>
        Boolean Feed()
        {
            // ---
            Int32 offset = 0;
            Int32 offset0 = offset;
            // The row layout is sweep columns, then bias, then monitor, then NaN padding. Each
            // offset is the sum of the earlier group sizes. For example, counts 2, 1, 3 and 1 give
            // offsets 0, 2, 3 and 6, and a row of 7.
            Int32 offset1 = offset0 + sweepDataReader.DatumDscrs.Count;
            Int32 offset2 = offset1 + biasDataReader.DatumDscrs.Count;
            Int32 offset3 = offset2 + monitorDataReader.DatumDscrs.Count;
            IQualifiedDouble[] buffer =
                new IQualifiedDouble[
                    sweepDataReader.DatumDscrs.Count
                  + biasDataReader.DatumDscrs.Count
                  + monitorDataReader.DatumDscrs.Count
                  + nanDataReader.DatumDscrs.Count
              ];
            // The true flag marks the first trigger of the run. StepAndFeed passes it only for its
            // first step.
            trigger.Trigger(
                true,
                bias.CollectChannels(),
                monitor.Sequence.GetMonitoredChannels()
            );
            Context.Cuios.FlushAllQueues();
            try { trigger.ThrowOnErrorNoClearBuffer(); }
            catch ( GenericSetupException e ) { trigger.Abort(); throw e; }
            bias.AssertDioTrigger();
            Int32 i = 0;
            while ( true )
            {
                try
                {
                    lock ( trigger )
                    {
                        if ( Aborting )
                            break;
                        // ---
                        Int32 moncount = 0;
                        // A return of -1 from the monitor read means no monitor data for this row.
                        // The row is padded with NaN, and the loop stops once the primary trigger
                        // count is reached. A return of -2 retries the row without advancing i.
                        if ( !monitorDataReader.DataEnded )
                        {
                            moncount = monitorDataReader
                                .Read(
                                    feedTimeout,
                                    buffer,
                                    offset2
                                )
                            ;
                            if ( moncount == -1 )
                            {
                                fillNan(
                                    buffer,
                                    offset2,
                                    monitorDataReader.DatumDscrs.Count
                                );
                                if ( i >= sweep.Primary.TriggerCount )
                                    break;  // no measurement any further
                            }
                            if ( moncount == -2 )
                                continue;   // trigger was restarted
                        }
                        else
                        {
                            fillNan(
                                buffer,
                                offset2,
                                monitorDataReader.DatumDscrs.Count
                            );
                            if ( i >= sweep.Primary.TriggerCount )
                                break;  // no measurement any further
                        }
                        // ---
                        if ( sweepDataReader.Read(feedTimeout, buffer, offset0) < 0 )
                            break;
                        if ( biasDataReader.Read(feedTimeout, buffer, offset1) < 0 )
                            break;
                        // ---
                    }
                    // NaN-padding columns are written outside the lock, right before the row is
                    // sunk. i counts only rows that were delivered.
                    nanDataReader.Read(buffer, offset3);
                    SinkData(buffer);
                    i++;
                }
                catch ( TimeoutException )
                {
                    // A timeout is tolerated. The loop stops if any reader has reached its end or
                    // an error is asserted, for the final trigger error check. Otherwise it keeps
                    // waiting.
                    if ( monitorDataReader.DataEnded
                      || sweepDataReader.DataEnded
                      || biasDataReader.DataEnded
                    )
                        break;
                    if ( ErrorAsserted )
                        break;
                }
                if ( Aborting )
                {
                    trigger.Abort();
                    return false;
                }
            }
            try
            {
                // The trigger is always aborted after the loop, even when an error is rethrown.
                trigger.ThrowOnErrorNoClearBuffer();
            }
            catch ( GenericSetupException e )
            {
                throw e;
            }
            finally
            {
                trigger.Abort();
            }
            port.WaitForCompletion();
            // When the post-sweep output is the start value, the primary source is set up again
            // after completion so that it returns to its start.
            if ( sweep.Primary.PostOutput
                .Equals(PostSweepOutput.StartValue)
            )
            {
                sweep.Primary.SetUp();
                sweep.ThrowOnError();
            }
            return true;
        }

        /// <summary>Implements process for compound measurement case.</summary>
        Boolean StepAndFeed()
        {
            // ---
            Int32 offset = 0;
            Int32 offset0 = offset;
            Int32 offset1 = offset0 + sweepDataReader.DatumDscrs.Count;
            Int32 offset2 = offset1 + biasDataReader.DatumDscrs.Count;
            Int32 offset3 = offset2 + monitorDataReader.DatumDscrs.Count;
            IQualifiedDouble[] buffer =
                new IQualifiedDouble[
                    sweepDataReader.DatumDscrs.Count
                  + biasDataReader.DatumDscrs.Count
                  + monitorDataReader.DatumDscrs.Count
                  + nanDataReader.DatumDscrs.Count
              ];
            SmuSecondarySweepSetup ss = sweep.Secondary.Sweep;
            // The secondary steps stop early once an error is asserted or the run is aborted. Each
            // step clears the readers' end flags so that the next primary run can be read again.
            for ( Int32 j = 0, count = ss.Count; j < count && !ErrorAsserted && !Aborting; j++ )
            {
                monitorDataReader.ClearDataEnded();
                sweepDataReader.ClearDataEnded();
                biasDataReader.ClearDataEnded();
                ss.Step(j);
                trigger.Trigger(
                    j == 0,
                    bias.CollectChannels(),
                    monitor.Sequence.GetMonitoredChannels()
                );
                Context.Cuios.FlushAllQueues();
                try { trigger.ThrowOnErrorNoClearBuffer(); }
                catch ( GenericSetupException e ) { trigger.Abort(); throw e; }
                bias.AssertDioTrigger();
                // ---
                Int32 i = 0;
                while ( true )
                {
                    try
                    {
                        lock ( trigger )
                        {
                            if ( Aborting )
                                break;
                            // ---
                            Int32 moncount = 0;
                            if ( !monitorDataReader.DataEnded )
                            {
                                moncount = monitorDataReader
                                    .Read(
                                        feedTimeout,
                                        buffer,
                                        offset2
                                    )
                                ;
                                if ( moncount == -1 )
                                {
                                    fillNan(
                                        buffer,
                                        offset2,
                                        monitorDataReader.DatumDscrs.Count
                                    );
                                    if ( i >= sweep.Primary.TriggerCount )
                                        break;  // no measurement any further
                                }
                                if ( moncount == -2 )
                                    continue;   // trigger was restarted
                            }
                            else
                            {
                                fillNan(
                                    buffer,
                                    offset2,
                                    monitorDataReader.DatumDscrs.Count
                                );
                                if ( i >= sweep.Primary.TriggerCount )
                                    break;  // no measurement any further
                            }
                            // ---
                            if ( sweepDataReader.Read(feedTimeout, buffer, offset0)
                                < 0
                            )
                                break;
                            if ( biasDataReader.Read(feedTimeout, buffer, offset1)
                                < 0
                            )
                                break;
                            // ---
                        }
                        nanDataReader.Read(buffer, offset3);
                        SinkData(buffer);
                        i++;
                    }
                    catch ( TimeoutException )
                    {
                        if ( monitorDataReader.DataEnded
                            || sweepDataReader.DataEnded
                            || biasDataReader.DataEnded
                        )
                            break;
                        if ( ErrorAsserted )
                            break;
                    }
                    if ( Aborting )
                    {
                        trigger.Abort();
                        return false;
                    }
                }
                try
                {
                    trigger.ThrowOnErrorNoClearBuffer();
                }
                catch ( GenericSetupException e )
                {
                    throw e;
                }
                finally
                {
                    trigger.Abort();
                }
                port.WaitForCompletion();
                if ( sweep.Primary.PostOutput
                    .Equals(PostSweepOutput.StartValue)
                )
                {
                    sweep.Primary.SetUp();
                    sweep.ThrowOnError();
                }
            }
            return true;
        }

        /// <summary>
        /// Checks if there are corresponding data readers for the sweep, bias and
        /// monitor channels as well as Nan pad; if not, creates the default ones.
        /// </summary>
        void SecureDataReaders()
        {
            // If any one reader is missing, all of them are rebuilt with a default selection made
            // of only the primary sweep's data items.
            if ( sweepDataReader == null
              || biasDataReader == null
              || monitorDataReader == null
              || nanDataReader == null
            )
            {
                DatumDescriptorSet selection = new DatumDescriptorSet();
                sweep.Primary.Sweep.CollectData(selection);
                CreateDataReaders(selection);
            }
        }

        /// <summary>Maps the sets of data readers to the data items selected.</summary>
        void CreateDataReaders(DatumDescriptorSet selection)
        {
            // Source ranges are confined before the readers are selected. Selected items that no
            // sweep, bias or monitor reader claims go to the NaN generator, so every selected
            // column gets a value.
            sweep.ConfineSourceRange();
            bias.ConfineSourceRange();
            sweepDataReader = sweep.SelectData(selection);
            biasDataReader = bias.SelectData(selection);
            monitorDataReader = monitor.SelectData(selection);
            DatumDescriptorSet dscrset = new DatumDescriptorSet();
            for ( Int32 i = 0; i < selection.Count; i++ )
            {
                DatumDescriptor dscr = selection[i];
                if ( monitorDataReader.DatumDscrs.IndexOf(dscr) < 0
                  && biasDataReader.DatumDscrs.IndexOf(dscr) < 0
                  && sweepDataReader.DatumDscrs.IndexOf(dscr) < 0
                )
                    dscrset.Add(dscr);
            }
            nanDataReader = new NanDataGeneratorSet(dscrset);
        }

        /// <summary>Collects data descriptors.</summary>
        void Collect(DatumDescriptorSet buffer, IChannelDataReader reader)
        {
            DatumDescriptorSet orgDscrs = reader.CloneDatumDscrs();
            for ( Int32 i = 0; i < orgDscrs.Count; i++ )
            {
                try
                {
                    // A descriptor name that appears twice among the readers is reported as a
                    // DuplicateDataNameException instead of the set's ArgumentException.
                    buffer.Add(orgDscrs[i]);
                }
                catch ( ArgumentException )
                {
                    throw new DuplicateDataNameException(orgDscrs[i].Name);
                }
            }
        }

        /// <summary>Collects data descriptors.</summary>
        void Collect(
            DatumDescriptorSet buffer,
            NanDataGeneratorSet reader
        )
        {
            DatumDescriptorSet orgDscrs = reader.CloneDatumDscrs();
            for ( Int32 i = 0; i < orgDscrs.Count; i++ )
            {
                try
                {
                    buffer.Add(orgDscrs[i]);
                }
                catch ( ArgumentException )
                {
                    throw new DuplicateDataNameException(orgDscrs[i].Name);
                }
            }
        }

        /// <summary>Determines the monitor mode from the present states.</summary>
        protected IvSweepMonitorSetup.Modes SwitchMonitorMode()
        {
            // The order of these tests sets precedence. A pulsed primary or synchronous sweep wins
            // over a pulsed secondary sweep or pulsed bias. This must run before
            // InspectPulseDutyCycle and the monitor setup, both of which read Mode.
            if ( sweep.Primary.Sweep.PrimaryPulsed )
                return monitor.Mode = IvSweepMonitorSetup.Modes.Pulsed;
            if ( sweep.Primary.Sweep.Synchronous.Enabled
              && sweep.Primary.Sweep.SynchronousPulsed
            )
                return monitor.Mode = IvSweepMonitorSetup.Modes.Pulsed;
            if ( sweep.Secondary.Sweep.Enabled && sweep.Secondary.Sweep.Pulsed )
                return monitor.Mode =
                    IvSweepMonitorSetup.Modes.PulsedSecondarySweep
                ;
            BiasSetupSequence biasseq = bias.Sequence;
            for ( Int32 i = 0; i < biasseq.Count; i++ )
            {
                SmuIvBiasSetup smubias = biasseq[i] as SmuIvBiasSetup;
                if ( smubias != null && smubias.Bias.Pulsed )
                    return monitor.Mode =
                        IvSweepMonitorSetup.Modes.PulsedSecondarySweep
                    ;
            }
            return monitor.Mode = IvSweepMonitorSetup.Modes.Monitor;
        }

        /// <summary>
        /// Returns the pulse duration maximum for the primary sweep.
        /// </summary>
        Double getPrimaryMaxDuration(Double dPeriod)
        {
            PrimaryIvSweepSetup psweep = sweep.Primary;
            Double maxi = VirtualSmu.Duration.MaxValue;
            if ( psweep.Sweep.PrimaryPulsed )
            {
                Double current = 0.0, voltagemax = 0.0;
                // In current-source mode the worst case is the larger magnitude of start and stop
                // current, paired with the voltage compliance. Signs are dropped, so a sweep from
                // -0.1 A to 0.05 A is checked at 0.1 A.
                if ( psweep.Effective == PrimaryIvSweepSetup.SetupSwitch.I )
                {
                    current = Math.Max(
                        Math.Abs(psweep.Sweep.Start.Value),
                        Math.Abs(psweep.Sweep.Stop.Value)
                    );
                    voltagemax = Math.Abs(psweep.Sweep.Compliance.Value);
                    maxi = Math.Min(
                        maxi,
                        VirtualSmu.Duration.GetMaxDurationForCurr(
                            current,
                            voltagemax
                        )
                    );
                }
                else
                {
                    // In voltage-source mode the roles swap: the larger magnitude of start and
                    // stop voltage is paired with the current compliance.
                    voltagemax = Math.Max(
                        Math.Abs(psweep.Sweep.Start.Value),
                        Math.Abs(psweep.Sweep.Stop.Value)
                    );
                    current = Math.Abs(psweep.Sweep.Compliance.Value);
                    maxi = Math.Min(
                        maxi,
                        VirtualSmu.Duration.GetMaxDurationForVolt(
                            voltagemax,
                            current
                        )
                    );
                }
                // The 2.5 % duty cap applies only when the device table gave a real limit. If the
                // lookup returned the unlimited value, the bound stays unlimited and is not tied
                // to the period. Example: a 20 ms period caps the width at 0.5 ms.
                if ( maxi != VirtualSmu.Duration.MaxValue )
                    maxi = Math.Min(maxi, dPeriod * 0.025);
            }
            return maxi;
        }

        /// <summary>
        /// Returns the pulse duration maximum for the secondary sweep.
        /// </summary>
        Double getSecondaryMaxDuration(Double dPeriod)
        {
            SecondaryIvSweepSetup ssweep = sweep.Secondary;
            Double maxi = VirtualSmu.Duration.MaxValue;
            // A secondary sweep counts only when it is both enabled and pulsed. Otherwise the
            // unlimited maximum is returned and has no effect on the outer minimum.
            if ( ssweep.Sweep.Enabled && ssweep.Sweep.Pulsed )
            {
                Double current = 0.0, voltagemax = 0.0;
                if ( ssweep.Effective == SecondaryIvSweepSetup.SetupSwitch.I )
                {
                    current = Math.Max(
                        Math.Abs(ssweep.Sweep.Start.Value),
                        Math.Abs(ssweep.Sweep.Stop.Value)
                    );
                    voltagemax = Math.Abs(ssweep.Sweep.Compliance.Value);
                    maxi = Math.Min(
                        maxi,
                        VirtualSmu.Duration.GetMaxDurationForCurr(
                            current,
                            voltagemax
                        )
                    );
                }
                else
                {
                    voltagemax = Math.Max(
                        Math.Abs(ssweep.Sweep.Start.Value),
                        Math.Abs(ssweep.Sweep.Stop.Value)
                    );
                    current = Math.Abs(ssweep.Sweep.Compliance.Value);
                    maxi = Math.Min(
                        maxi,
                        VirtualSmu.Duration.GetMaxDurationForVolt(
                            voltagemax,
                            current
                        )
                    );
                }
                if ( maxi != VirtualSmu.Duration.MaxValue )
                    maxi = Math.Min(maxi, dPeriod * 0.025);
            }
            return maxi;
        }

        /// <summary>
        /// Returns the pulse duration maximum for the bias channels.
        /// </summary>
        Double getBiasMaxDuration(Double dPeriod)
        {
            Double maxi = VirtualSmu.Duration.MaxValue;
            for ( Int32 i = 0; i < bias.Sequence.Count; i++ )
            {
                SmuIvBiasSetup smuBias = bias.Sequence[i] as SmuIvBiasSetup;
                // Only SMU bias entries that are pulsed add a limit. Other bias types in the
                // sequence are skipped. Because the minimum accumulates across the loop, the most
                // restrictive channel decides.
                if ( smuBias != null && smuBias.Bias.Pulsed )
                {
                    Double current = 0.0, voltagemax = 0.0;
                    if ( smuBias.Effective == SmuIvBiasSetup.SetupSwitch.I )
                    {
                        current = Math.Abs(smuBias.Bias.Source.Value);
                        voltagemax = Math.Abs(smuBias.Bias.Compliance.Value);
                        maxi = Math.Min(
                            maxi,
                            VirtualSmu.Duration.GetMaxDurationForCurr(
                                current,
                                voltagemax
                            )
                        );
                    }
                    else
                    {
                        voltagemax = Math.Abs(smuBias.Bias.Source.Value);
                        current = Math.Abs(smuBias.Bias.Compliance.Value);
                        maxi = Math.Min(
                            maxi,
                            VirtualSmu.Duration.GetMaxDurationForVolt(
                                voltagemax,
                                current
                            )
                        );
                    }
                    // Applying the duty cap inside the loop is harmless to repeat, since the
                    // minimum with the same period bound is idempotent.
                    if ( maxi != VirtualSmu.Duration.MaxValue )
                        maxi = Math.Min(maxi, dPeriod * 0.025);
                }
            }
            return maxi;
        }

        /// <summary>Inspects the duty cycle for pulsed mode operation.</summary>
        void InspectPulseDutyCycle()
        {
            // The duty-cycle and width checks run only in plain pulsed mode. The
            // PulsedSecondarySweep and Monitor modes skip them entirely.
            if ( monitor.Mode != IvSweepMonitorSetup.Modes.Pulsed )
                return;
            SmuPulseApertureTimingInspector.Inspect(
                Context,
                adc.HsAdc,
                pulse
            );
            // The allowed pulse width starts at the pulse period and only shrinks: each pulsed
            // primary, secondary or bias output can lower it, and a pulse duration above the
            // result throws with the range from the device minimum up to that bound. For example,
            // a 10 ms period with a device limit of 1 ms for the primary sweep gives min(10 ms, 1
            // ms, 10 ms * 0.025 = 0.25 ms), so 0.25 ms.
            Double maxi = Math.Min(
                VirtualSmu.Duration.MaxValue,
                pulse.Pulse.Period.Value
            );
            maxi = Math.Min(maxi, getPrimaryMaxDuration(pulse.Pulse.Period.Value));
            maxi = Math.Min(maxi, getSecondaryMaxDuration(pulse.Pulse.Period.Value));
            maxi = Math.Min(maxi, getBiasMaxDuration(pulse.Pulse.Period.Value));
            if ( pulse.Pulse.Duration.Value > maxi )
                throw new SmuPulseWidthOutOfRangeException(
                    VirtualSmu.Duration.MinValue,
                    maxi
                );
        }
        #endregion
    }
}
