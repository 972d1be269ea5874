using System;
using System.Threading;
using System.Collections.Generic;

using Agilent.B1500.ObjectModels;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Models;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using TimeoutException=Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException;


namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions
{
    /// <summary>
    ///   Provides a template setup function to conduct multi-channel I/V sweep measurement.
    /// </summary>
    public abstract class MultiChannelIvSweepSetupFunctionBase
      : MeasurementFunction, IMultiChannelIvSweepSetupFunction
    {
        /// <summary>
        ///   Instantiates a new instance. Preset setups are retained by default.
        /// </summary>
        /// <param name="context">Result instance context</param>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentOutOfRangeException"/>
        protected MultiChannelIvSweepSetupFunctionBase
        (
          ISetupContext context,
          MultiChannelPortSetup port,
          MultiChannelIvSweepSourceSetup sweep,
          MultiChannelBiasSetup bias,
          MultiChannelIvPulseSetup pulse,
          MultiChannelIvSweepMonitorSetup monitor,
          IvSweepTimingSetup timing,
          AdcSetup adc,
          WaitTimeSetup wait,
          MultiChannelSpguSetupStub spgu,
          SelectorSemiconductorRelaySetupStub selectorRelay
        )
         : base(context)
        {
            // Every setup is preset against the context before it is stored. The readers stay null
            // until data is selected or secured.
            Throw.ForNullArgs(port, sweep, bias, pulse,
              monitor, timing, adc, wait, spgu, selectorRelay);

            port.Preset(context);
            this.port = port;
            sweep.Preset(context);
            this.sweep = sweep;
            bias.Preset(context);
            this.bias = bias;
            pulse.Preset(context);
            this.pulse = pulse;
            monitor.Preset(context);
            this.monitor = monitor;
            timing.Preset(context);
            this.timing = timing;
            adc.Preset(context);
            this.adc = adc;
            wait.Preset(context);
            this.wait = wait;
            spgu.Preset(context);
            this.spgu = spgu;
            selectorRelay.Preset(context);
            this.selectorRelay = selectorRelay;
            this.trigger = new InternalTrigger(context);
            this.sweepDataReader = null;
            this.biasDataReader = null;
            this.monitorDataReader = null;
            this.nanDataReader = null;
        }


        /// <summary>
        ///   Instantiates a replica of the specified function instance.
        /// </summary>
        /// <param name="x">Instance to be copied from</param>
        /// <exception cref="ArgumentNullException"/>
        protected MultiChannelIvSweepSetupFunctionBase(MultiChannelIvSweepSetupFunctionBase x)
         : base(x)
        {
            // The copy gets cloned setups and a new trigger bound to its own context. Readers are
            // not copied and are rebuilt on demand.
            port = (MultiChannelPortSetup)x.port.Clone();
            sweep = (MultiChannelIvSweepSourceSetup)x.sweep.Clone();
            bias = (MultiChannelBiasSetup)x.bias.Clone();
            pulse = (MultiChannelIvPulseSetup)x.pulse.Clone();
            monitor = (MultiChannelIvSweepMonitorSetup)x.monitor.Clone();
            timing = (IvSweepTimingSetup)x.timing.Clone();
            adc = (AdcSetup)x.adc.Clone();
            wait = (WaitTimeSetup)x.wait.Clone();
            spgu = (MultiChannelSpguSetupStub)x.spgu.Clone();
            selectorRelay = (SelectorSemiconductorRelaySetupStub)x.selectorRelay.Clone();
            this.trigger = new InternalTrigger(Context);
            this.sweepDataReader = null;
            this.biasDataReader = null;
            this.monitorDataReader = null;
            this.nanDataReader = null;
        }


        /// <summary>
        ///   Gets an interface to globally used setup, such as channel definition.
        /// </summary>
        IMultiChannelPortSetup IMultiChannelIvSweepSetupFunction.Port { get { return this.port; } }


        /// <summary>
        ///   Gets an object holding port setup of this function.
        /// </summary>
        public MultiChannelPortSetup Port { get { return this.port; } }
        /// <summary>
        ///   Gets an interface to sweep setup.
        /// </summary>
        IMultiChannelIvSweepSourceSetup IMultiChannelIvSweepSetupFunction.Sweep { get { return this.sweep; } }


        /// <summary>
        ///   Gets an object holding sweep setup of this function.
        /// </summary>
        public MultiChannelIvSweepSourceSetup Sweep { get { return sweep; } }
        /// <summary>
        ///   Gets an interface to bias source setup of this function.
        /// </summary>
        IMultiChannelBiasSetup IMultiChannelIvSweepSetupFunction.Bias { get { return this.bias; } }


        /// <summary>
        ///   Gets an object holding bias source setup of this function.
        /// </summary>
        public MultiChannelBiasSetup Bias { get { return bias; } }
        /// <summary>
        ///   Gets an interface to pulse setup of this function.
        /// </summary>
        IMultiChannelIvPulseSetup IMultiChannelIvSweepSetupFunction.Pulse { get { return this.pulse; } }


        /// <summary>
        ///   Gets an object holding pulse setup of this function.
        /// </summary>
        public MultiChannelIvPulseSetup Pulse { get { return pulse; } }
        /// <summary>
        ///   Gets an interface to monitor setup of this function.
        /// </summary>
        IMultiChannelIvSweepMonitorSetup IMultiChannelIvSweepSetupFunction.Monitor { get { return this.monitor; } }


        /// <summary>
        ///   Gets an object holding monitor setup of this function.
        /// </summary>
        public MultiChannelIvSweepMonitorSetup Monitor { get { return monitor; } }
        /// <summary>
        ///   Gets an interface to timing setup of this fucntion.
        /// </summary>
        IIvSweepTimingSetup IMultiChannelIvSweepSetupFunction.Timing { get { return this.timing; } }


        /// <summary>
        ///   Gets an object to timing of this fucntion.
        /// </summary>
        public IvSweepTimingSetup Timing { get { return this.timing; } }
        /// <summary>
        ///   Gets an interface to ADC setup of this fucntion.
        /// </summary>
        IAdcSetup IMultiChannelIvSweepSetupFunction.Adc { get { return this.adc; } }


        /// <summary>
        ///   Gets an object to ADC setup of this fucntion.
        /// </summary>
        public AdcSetup Adc { get { return this.adc; } }
        /// <summary>
        ///   Gets an interface to wait time setup of this function.
        /// </summary>
        IWaitTimeSetup IMultiChannelIvSweepSetupFunction.Wait { get { return this.wait; } }


        /// <summary>
        ///   Gets an object to wait time setup of this function.
        /// </summary>
        public WaitTimeSetup Wait { get { return this.wait; } }
        /// <summary>
        ///   Gets an interface to SPGU setup of this function.
        /// </summary>
        IMultiChannelSpguSetup IMultiChannelIvSweepSetupFunction.Spgu { get { return this.spgu; } }

        /// <summary>
        ///   Gets an object holding SPGU setup of this function.
        /// </summary>
        public MultiChannelSpguSetupStub Spgu { get { return this.spgu; } }


        /// <summary>
        ///   Gets a selector setup.
        /// </summary>
        ISelectorSemiconductorRelaySetup IMultiChannelIvSweepSetupFunction.SelectorRelay
        { get { return this.selectorRelay; } }


        /// <summary>
        ///   Gets a selector setup.
        /// </summary>
        public SelectorSemiconductorRelaySetupStub SelectorRelay
        { get { return this.selectorRelay; } }


        /// <summary>
        ///   Resets this setup with setup of the specified context.
        /// </summary>
        /// <param name="context">Result instance context</param>
        /// <exception cref="ArgumentNullException"/>
        public override void Preset(ISetupContext context)
        {
            // The base is preset first, then every setup and the trigger.
            base.Preset(context);
            this.Preset();
        }


        /// <summary>
        ///   Inspects sweep and bias setups.
        /// </summary>
        /// <exception cref="IncompatibleDestinationException"/>
        /// <!-- 2010-02-09 Added. -->
        public void InspectSetups()
        {
            this.sweep.Inspect();
            this.bias.Inspect();
        }


        /// <summary>
        ///   Gets a collection of measured data objects.
        /// </summary>
        /// <returns>
        ///   Descripors of data generated by measurement with this function.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        ///   When measurement has not been completed yet.
        /// </exception>
        public override DatumDescriptorSet CollectData()
        {
            DatumDescriptorSet buffer = new DatumDescriptorSet();

            this.sweep.CollectData(buffer);
            this.bias.CollectData(buffer);

            this.monitor.CollectTimeStampData(buffer);

            return buffer;
        }


        /// <summary>
        ///   Selects data to be retrieved after execution.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        ///   When no data is sinkable in this function.
        /// </exception>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentOutOfRangeException"/>
        public override void SelectData(DatumDescriptorSet selection)
        {
            Verify.NotNull(selection);

            CreateDataReaders(selection);
        }


        /// <summary>
        ///   Gets a collection of measured data sinked.
        /// </summary>
        /// <returns>
        ///   Measured data objects.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        ///   When measurement has not been completed or <see cref="CollectData"/> has been never called.
        /// </exception>
        /// <remarks>
        ///   Values set to a data object that are <i>N/A</i> data (see <see cref="CircumstantialDouble"/>)
        ///   are set instead. In case that no measurement due to monitor setup is conducted at all data in
        ///   returned descriptor set is retained but all values become `nan'.
        /// </remarks>
        public override DatumDescriptorSet GetData()
        {
            // Default readers are created if none exist, so GetData works without an earlier
            // SelectData.
            this.SecureDataReaders();

            DatumDescriptorSet buffer = new DatumDescriptorSet();

            // Descriptors are appended in buffer order (sweep, bias, monitor, NaN). A repeated
            // name raises DuplicateDataNameException.
            if ((this.sweepDataReader != null))
            {
                this.Collect(buffer, this.sweepDataReader);
            }

            if ((this.biasDataReader != null))
            {
                this.Collect(buffer, this.biasDataReader);
            }

            if ((this.monitorDataReader != null))
            {
                this.Collect(buffer, this.monitorDataReader);
            }

            if (this.nanDataReader != null)
            {
                this.Collect(buffer, this.nanDataReader);
            }

            return buffer;
        }


        /// <summary>
        ///   Gets the number of steps of the secondary sweep defined with this object.
        /// </summary>
        public override int Var2Count
        {
            get
            {
                // Returns 0 when the secondary sweep is disabled, whatever its configured count.
                return this.sweep.Secondary.Sweep.Enabled ? this.sweep.Secondary.Sweep.Count : 0;
            }
        }


        /// <summary>
        ///   Measures defined I-V data.
        /// </summary>
        /// <returns>
        ///   True when measurement has completed. Otherwise (e.g. aborted) false.
        /// </returns>
        protected override bool InvokeMeasurement()
        {
            // The outer finally always calls SinkData(null), whether the run returns, aborts or
            // throws.
            try
            {
                #region -functions
                // The stepped feed is used only when the secondary sweep is enabled. Otherwise a
                // single sweep is run.
                FeedingMethod Feed = this.sweep.Secondary.Sweep.Enabled
                  ? this.StepAndFeed : (FeedingMethod)this.Feed;
                /* Single sweep or measurement only */
                #endregion

                SecureDataReaders();
                // The monitor mode must be decided before InspectPulseDutyCycle and before monitor
                // setup.
                SwitchMonitorMode();

                Context.Cuios.ClearAllErrors();
                Context.Cuios.ClearAllBuffers();

                port.SetUp();

                // A bias-retentive primary sweep retains the port here, and the port is not
                // stabilized in the finally block.
                if (sweep.Primary.BiasRetentive)
                {
                    port.Retain();
                }

                try
                {
                    CurrentComplianceTable compTable = new CurrentComplianceTable();
                    selectorRelay.SetUp();
                    selectorRelay.ThrowOnError();

                    // Pulse widths are checked before any pulse, bias or sweep setup is sent.
                    InspectPulseDutyCycle();

                    pulse.SetUp();
                    pulse.ThrowOnError();
                    bias.SetUp();
                    // The bias trigger count is set after bias.SetUp and before its error check,
                    // so it follows the primary sample count.
                    this.bias.ApplyTriggerCount(this.sweep.Primary.SampleCount);
                    bias.ThrowOnError();
                    sweep.SetUp();
                    sweep.ThrowOnError();
                    timing.SetUp();
                    // Timing is applied to the bias, monitor, pulse and ADC setups after they have
                    // been configured.
                    this.timing.ApplyTo(bias, monitor, pulse, adc);
                    timing.ThrowOnError();
                    wait.SetUp();
                    wait.ThrowOnError();
                    
                    // The ADC needs the monitored channels before its own setup.
                    this.adc.SetMonitorChannels(this.monitor.Sequence.GetMonitoredChannels());
                    this.adc.SetUp();
                    this.adc.ThrowOnError();

                    this.monitor.SetUp();
                    this.monitor.ApplyTriggerCount(this.sweep.Primary.SampleCount);
                    monitor.ThrowOnError();

                    spgu.SetUp();
                    spgu.ThrowOnError();

                    // An abort during setup returns false before any queue is opened.
                    if (Aborting)
                    {
                        return false;
                    }

                    // The queue is always closed, even if feeding throws.
                    this.Context.Cuio.OpenQueue();

                    try
                    {
                        return Feed();
                    }
                    finally
                    {
                        this.Context.Cuio.CloseQueue();
                    }
                }
                finally
                {
                    // The port is always waited on. It is stabilized only when the bias is not
                    // retained.
                    port.WaitForCompletion();

                    if (!this.sweep.Primary.BiasRetentive)
                    {
                        port.Stabilize();
                    }
                }
            }
            finally
            {
                SinkData(null);
            }
        }


        /// <summary>
        ///   Stops measurement of measurement tasks.
        /// </summary>
        protected override void AbortMeasurement()
        {
            // Takes the same lock as the feed loop so that the abort lands between row reads.
            lock (this.trigger)
            {
                this.trigger.Abort();
            }
        }

        /// <summary>
        /// After an abort, this waits with growing sleeps of 1, 2, 4 ms and so on up to 128 ms. The
        /// total is about 127 ms, or less if an error is asserted earlier.
        /// </summary>
        protected override void WindUpMeasurement()
        {
            if (Aborting)
            {
                TimeSpan period = TimeSpan.FromMilliseconds(waitingErrorTimeout);
                TimeSpan d = TimeSpan.FromMilliseconds(1);
                TimeSpan elapse = TimeSpan.Zero;
                while (elapse <= period)
                {
                    Thread.Sleep(d);
                    elapse += d;
                    // The step doubles only while it is below the 100 ms period and then stays at
                    // 128 ms.
                    d += d < period ? d : TimeSpan.Zero;

                    if (this.ErrorAsserted)
                    {
                        break;
                    }
                }
            }
        }


        /// <summary>
        ///   Gets error codes error check with this function.
        /// </summary>
        protected override ErrorCode[] GetErrorMask()
        {
            return new ErrorCode[0];
        }

        private void Preset()
        {
            port.Preset(this.Context);
            sweep.Preset(this.Context);
            bias.Preset(this.Context);
            pulse.Preset(this.Context);
            monitor.Preset(this.Context);
            timing.Preset(this.Context);
            adc.Preset(this.Context);
            wait.Preset(this.Context);
            spgu.Preset(this.Context);
            selectorRelay.Preset(this.Context);
            trigger.Preset(this.Context);
        }


        /// <summary>
        /// Fills count slots from offset with NaN values. The caller passes the monitor slice.
        /// </summary>
        private void fillNan(IQualifiedDouble[] buffer, int offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                buffer[offset + i] = new QualifiedDouble(double.NaN);
            }
        
        }
        
        
        #region -methods
        #region -feeding methods
        /// <summary>
        ///   Starts voltage or current sweep, reads data and sinks.
        /// </summary>
        /// <returns>
        ///   True to indicate that data is fed. Otherwise false.
        /// </returns>
        private bool Feed()
        {
            // Each row buffer holds the sweep, bias, monitor and NaN slices back to back. With
            // counts of 2, 3, 1 and 1, the slices start at 0, 2, 5 and 6 and the buffer length is
            // 7.
            int start;
            /* Start offset to be stored the next data element */

            start = 0;
            int start1 = start + this.sweepDataReader.DatumDscrs.Count;
            /* Start offset to be stored the next data element */
            int start2 = start1 + this.biasDataReader.DatumDscrs.Count;
            /* Start offset to be stored the next data element */
            int start3 = start2 + this.monitorDataReader.DatumDscrs.Count;

            IQualifiedDouble[] buffer = new IQualifiedDouble[this.sweepDataReader.DatumDscrs.Count +
              this.biasDataReader.DatumDscrs.Count
              + this.monitorDataReader.DatumDscrs.Count
              + this.nanDataReader.DatumDscrs.Count];
            /* Each of those datum descriptors is read independently and stored independently. */

            trigger.Trigger(true,this.bias.CollectChannels(), this.monitor.Sequence.GetMonitoredChannels());

            // Queues are flushed before the error check so that trigger setup errors are reported
            // before any data is read.
            this.Context.Cuios.FlushAllQueues();

            try
            {
                this.trigger.ThrowOnErrorNoClearBuffer();
            }
            catch (GenericSetupException e)
            {
                this.trigger.Abort();
                throw e;
            }

            // The DIO trigger is asserted only after the trigger has been checked without error.
            this.bias.AssertDioTrigger();


            int sampleCount = 0;
        // Jumping back here re-enters the read loop after the monitor reports that it has no data
        // yet (-2) without sinking a row.
        Start:
            int recordsLast;

            while (true)
            {
                try
                {
                    // Reads hold the trigger lock so that AbortMeasurement cannot abort the
                    // trigger in the middle of reading one row.
                    lock (this.trigger)
                    {
                        if (Aborting)
                        {
                            goto EndFeed;
                        }
                        if (!this.monitorDataReader.DataEnded)
                        {
                            recordsLast = this.monitorDataReader.Read(feedTimeout, buffer, start2);
                            // A result of -1 means the monitor data ended. Its slice is filled
                            // with NaN and sampling keeps going until the primary sample count is
                            // reached.
                            if (recordsLast == -1)
                            {//Data is ended
                                fillNan(buffer, start2, this.monitorDataReader.DatumDscrs.Count);

                                if (sampleCount >= this.Sweep.Primary.SampleCount)
                                {
                                    //all data collected
                                    goto EndFeed;
                                }
                            }
                            if (recordsLast == -2)
                            {//No data, try next iteration.
                                goto Start;
                            }
                        }
                        else
                        {
                            // Once the monitor has ended, every later row carries NaN monitor
                            // values. Sweep and bias data are still read until the sample count is
                            // reached.
                            fillNan(buffer, start2, this.monitorDataReader.DatumDscrs.Count);
                            if (sampleCount >= this.Sweep.Primary.SampleCount)
                            {
                                //all data collected
                                goto EndFeed;
                            }
                        }

                        // A negative result from sweep or bias ends the feed without sinking a
                        // partial row.
                        if (this.sweepDataReader.Read(feedTimeout, buffer, start) < 0)
                        {
                            goto EndFeed;
                        }

                        if (this.biasDataReader.Read(feedTimeout, buffer, start1) < 0)
                        {
                            goto EndFeed;
                        }
                    }
                    // The NaN slice is written outside the lock. The row is sunk only after all
                    // four slices are filled, and only then is sampleCount advanced.
                    this.nanDataReader.Read(buffer, start3);
                    SinkData(buffer);
                    sampleCount++;
                }
                catch (TimeoutException)
                {
                    // A timeout after any reader has ended counts as normal completion. A timeout
                    // with an error asserted leaves the loop for the trigger error check. Any other
                    // timeout retries the read.
                    if (this.monitorDataReader.DataEnded || this.sweepDataReader.DataEnded || this.biasDataReader.DataEnded)
                    {
                        goto EndFeed;
                    }

                    if (this.ErrorAsserted)
                    {
                        goto EndFeed;
                    }
                }
                // On abort the trigger is stopped here and false is returned, skipping the
                // completion wait and the post-sweep output handling.
                if (Aborting)
                {
                    this.trigger.Abort();
                    return false;
                }
            }
        // Trigger errors are still raised here, but the finally block always aborts the trigger
        // first.
        EndFeed:
            try
            {
                this.trigger.ThrowOnErrorNoClearBuffer();
            }
            catch (GenericSetupException e)
            {
                throw e;
            }
            finally
            {
                this.trigger.Abort();
            }

            this.port.WaitForCompletion();
            
            // With PostOutput set to StartValue, the primary sweep is set up again after
            // completion, which applies its setup once more.
            if(this.sweep.Primary.PostOutput.Equals(PostSweepOutput.StartValue))
            {
                this.sweep.Primary.SetUp();
                this.sweep.ThrowOnError();
            }
            return true;
        }


        /// <summary>
        ///   Steps seondary sweep variable then starts voltage or current sweep, reads data and sinks.
        /// </summary>
        /// <returns>
        ///   True to indicate that data is fed. False when aborted.
        /// </returns>
        private  bool StepAndFeed()
        {
            // Uses the same buffer layout and read loop as Feed, repeated once per secondary step.
            // The loop stops early once an error is asserted or the run is aborted.
            int start;
            /* Start offset to be stored the next data element */
            start = 0;

            int start1 = start + this.sweepDataReader.DatumDscrs.Count;
            /* Start offset to be stored the next data element */

            int start2 = start1 + this.biasDataReader.DatumDscrs.Count;
            /* Start offset to be stored the next data element */

            int start3 = start2 + this.monitorDataReader.DatumDscrs.Count;

            IQualifiedDouble[] buffer = new IQualifiedDouble[sweepDataReader.DatumDscrs.Count + biasDataReader.DatumDscrs.Count + monitorDataReader.DatumDscrs.Count + nanDataReader.DatumDscrs.Count];
            /* Each of those datum descriptors is read independently and stored independently. */

            var iSecondaryStepSetup = this.sweep.Secondary.Sweep;
            int sampleCount;

            for( int i=0,N=iSecondaryStepSetup.Count; i<N && !ErrorAsserted && !Aborting; ++i)
            {
                
                // End flags are cleared for each step. Otherwise data that ended in one step would
                // end the next step at once.
                this.monitorDataReader.ClearDataEnded();
                this.sweepDataReader.ClearDataEnded();
                this.biasDataReader.ClearDataEnded();

                // Steps the secondary output before triggering the primary sweep for that step.
                iSecondaryStepSetup.Step(i);
                trigger.Trigger(i == 0,this.bias.CollectChannels(), this.monitor.Sequence.GetMonitoredChannels());

                this.Context.Cuios.FlushAllQueues();

                try
                {
                    this.trigger.ThrowOnErrorNoClearBuffer();
                }
                catch (GenericSetupException e)
                {
                    this.trigger.Abort();
                    throw e;
                }

                this.bias.AssertDioTrigger();

                // The sample count restarts at each step, so every step collects up to the primary
                // sample count.
                sampleCount = 0;
            Start:
                int recordsLast;

                while (true)
                {
                    try
                    {
                        lock (this.trigger)
                        {
                            if (Aborting)
                            {
                                goto EndFeed;
                            }
                            if (!this.monitorDataReader.DataEnded)
                            {
                                recordsLast = this.monitorDataReader.Read(feedTimeout, buffer, start2);
                                if (recordsLast == -1)
                                {//Data is ended
                                    fillNan(buffer, start2, this.monitorDataReader.DatumDscrs.Count);

                                    if (sampleCount >= this.Sweep.Primary.SampleCount)
                                    {
                                        //all data collected
                                        goto EndFeed;
                                    }
                                }
                                if (recordsLast == -2)
                                {//No data, try next iteration.
                                    goto Start;
                                }
                            }
                            else
                            {
                                fillNan(buffer, start2, this.monitorDataReader.DatumDscrs.Count);
                                if (sampleCount >= this.Sweep.Primary.SampleCount)
                                {
                                    //all data collected
                                    goto EndFeed;
                                }
                            }

                            if (this.sweepDataReader.Read(feedTimeout, buffer, start) < 0)
                            {
                                goto EndFeed;
                            }

                            if (this.biasDataReader.Read(feedTimeout, buffer, start1) < 0)
                            {
                                goto EndFeed;
                            }
                        }
                        this.nanDataReader.Read(buffer, start3);
                        SinkData(buffer);
                        sampleCount++;
                    }
                    catch (TimeoutException)
                    {
                        if (this.monitorDataReader.DataEnded || this.sweepDataReader.DataEnded || this.biasDataReader.DataEnded)
                        {
                            goto EndFeed;
                        }
                        
                        if (this.ErrorAsserted)
                        {
                            goto EndFeed;
                        }
                    }
                    // Leaving the while loop only happens on abort. The trigger is then stopped
                    // and false is returned without finishing the remaining steps.
                    if (Aborting)
                        break;
                }

                this.trigger.Abort();
                return false;

            // After each step ends, or an error is asserted, the trigger is checked and aborted,
            // and the port is waited on, before the next step.
            EndFeed:
                try
                {
                    this.trigger.ThrowOnErrorNoClearBuffer();
                }
                catch (GenericSetupException e)
                {
                    throw e;
                }
                finally
                {
                    this.trigger.Abort();
                }

                this.port.WaitForCompletion();

                if (this.sweep.Primary.PostOutput.Equals(PostSweepOutput.StartValue))
                {
                    this.sweep.Primary.SetUp();
                    this.sweep.ThrowOnError();
                }
            }
            return true;
        }
        #endregion

        /// <summary>
        ///   Creates data readers if no readers exist
        /// </summary>
        /// <remarks>
        ///   Measurements takes time up to a minute. For waste of time, this allows to omit selecting data
        ///   tasks before doing so; when no readers exist this quickly selects default measurement data as
        ///   called io measurement.
        /// </remarks>
        private void SecureDataReaders()
        {
            /* Selects default data sources */

            if ((this.sweepDataReader == null) || (this.biasDataReader == null)
                || (this.monitorDataReader == null) || (this.nanDataReader == null))
            {
                // The default selection is the first-sweep data of the primary sweep only.
                DatumDescriptorSet selection = new DatumDescriptorSet();
                sweep.Primary.CollectFirstSweepData(selection);
                CreateDataReaders(selection);
            }
        }


        /// <summary>
        /// Monitor readers are selected first because they claim the descriptors that are
        /// monitored. Sweep and bias then pick only from what remains, so no descriptor is read
        /// twice by monitor and sweep.
        /// </summary>
        private void CreateDataReaders(DatumDescriptorSet selection)  /* DO NOT tamper selection externally from here */
        {
            sweep.ConfineSourceRange();
            bias.ConfineSourceRange();

            // Consume monitor data descriptors first because they have the ordinals to data decriptors that are monitored in reader's side I/F.
            monitorDataReader = monitor.SelectData(selection);

            /* Select Monitored Data, this must be done before selecting sweep to select monitor data correctly. */
            DatumDescriptorSet remaining = selection.Clone();
            // Works on a clone so that selection keeps every requested descriptor for the nan pass
            // below.
            remaining.Remove(monitorDataReader.DatumDscrs);

            /* other sweep lane data */
            sweepDataReader = this.sweep.SelectData(remaining);
            // Bias selects from the same remaining set that sweep used.
            biasDataReader = this.bias.SelectData(remaining);


            /* If there is any remaining data descriptor that is not created result of the above, emit `nan' for them. */
            DatumDescriptorSet nanDataDescriptors = new DatumDescriptorSet();

            // Any requested descriptor that no reader claimed gets a NaN generator. This keeps
            // every selected name present in the output even when nothing measures it.
            for (int i = 0; i < selection.Count; i++)
            {
                DatumDescriptor descriptor = selection[i];
                if (monitorDataReader.DatumDscrs.IndexOf(descriptor) >= 0
            || biasDataReader.DatumDscrs.IndexOf(descriptor) >= 0
                  || sweepDataReader.DatumDscrs.IndexOf(descriptor) >= 0)
                {
                    continue;
                }
                else
                {
                    nanDataDescriptors.Add(descriptor);
                }
            }
            nanDataReader = new NanDataGeneratorSet(nanDataDescriptors);
        }


        /// <summary>
        /// A duplicate name makes DatumDescriptorSet.Add throw ArgumentException, which is turned
        /// into DuplicateDataNameException with that name.
        /// </summary>
        private void Collect(DatumDescriptorSet buffer, IChannelDataReader reader)
        {
            DatumDescriptorSet descriptors = reader.CloneDatumDscrs();
            for (int i = 0; i < descriptors.Count; i++)
            {
                try
                {
                    buffer.Add(descriptors[i]);
                    /* Ensure channel data writers have added no duplicated items. */
                }
                catch (ArgumentException)
                {
                    throw new DuplicateDataNameException(descriptors[i].Name);
                }
            }
        }


        private void Collect(DatumDescriptorSet buffer, NanDataGeneratorSet reader)
        {
            DatumDescriptorSet descriptors = reader.CloneDatumDscrs();
            for (int i = 0; i < descriptors.Count; i++)
            {
                try
                {
                    buffer.Add(descriptors[i]);
                    /* Ensure channel data writers have added no duplicated items. */
                }
                catch (ArgumentException)
                {
                    throw new DuplicateDataNameException(descriptors[i].Name);
                }
            }
        }
        
        
        /// <summary>
        /// The monitor runs in ADC mode if any primary range, the enabled secondary sweep, or any
        /// SMU bias is multi-channel pulsed. Otherwise it runs in Sampling mode. The first pulsed
        /// source found decides, and the mode is both stored and returned.
        /// </summary>
        protected MultiChannelIvSweepMonitorSetup.Modes SwitchMonitorMode()
        {
            var sourceSweepRange = sweep.Primary.Sequence;

            for (int i = 0; i < sourceSweepRange.Count; i++)
            {
                if (sourceSweepRange[i].Sweep.MultiChannelPulsed)
                {
                    return monitor.Mode = MultiChannelIvSweepMonitorSetup.Modes.ADC;
                }
            }

            if (sweep.Secondary.Sweep.Enabled)
            {
                if (sweep.Secondary.Sweep.MultiChannelPulsed)
                {
                    return monitor.Mode = MultiChannelIvSweepMonitorSetup.Modes.ADC;
                }
            }


            var biasSetup = this.bias.Sequence;

            for (int i = 0; i < biasSetup.Count; i++)
            {
                var biasSetupCh = biasSetup[i] as SmuIvBiasSetup;

                if (biasSetupCh != null
                  && biasSetupCh.Bias.MultiChannelPulsed)
                {
                    return monitor.Mode = MultiChannelIvSweepMonitorSetup.Modes.ADC;
                }
            }
            return monitor.Mode = MultiChannelIvSweepMonitorSetup.Modes.Sampling;
        }


        #region -monitor setug methods
        /// <summary>
        /// Lowers the voltage or current pulse-duration limit for each multi-channel pulsed primary
        /// sweep range. Ranges that are not pulsed leave both limits unchanged.
        /// </summary>
        private void getPrimaryMaxDuration(double dPeriod, ref double dVDurationMax, ref double dIDurationMax)
        {
            SmuIvSweepRangeSetupSequence sres = this.sweep.Primary.Sequence;
            for (int i = 0; i < sres.Count; i++)
            {
                if (sres[i].Sweep.MultiChannelPulsed)
                {
                    double dMax;

                    dMax = SmuPulseTimingTraits.VirtualSmu.Duration.MaxValue;

                    double dDelta = 0; 
                    double dCurr = 0;
                    // When the switch is Enabled, the larger absolute end of the sweep and the
                    // absolute compliance go to GetMaxDurationForCurr. The result tightens the
                    // current limit.
                    if (sres[i].Effective == SmuIvSweepRangeSetup.SetupSwitch.Enabled)
                    {
                        dDelta = Math.Max(Math.Abs(sres[i].Sweep.Start.Value), Math.Abs(sres[i].Sweep.Stop.Value));
                        dCurr = Math.Abs(sres[i].Sweep.Compliance.Value);
                        dMax = Math.Min(dMax, SmuPulseTimingTraits.VirtualSmu.Duration.GetMaxDurationForCurr(dDelta, dCurr));
                        // The 2.5 % period cap applies only when the curve actually restricted the
                        // duration. With a 10 ms period the cap is 0.25 ms.
                        if (dMax != SmuPulseTimingTraits.VirtualSmu.Duration.MaxValue)
                        {
                            dMax = Math.Min(dMax, dPeriod * 0.025);
                        }

                        dIDurationMax = Math.Min(dIDurationMax, dMax);
                    }
                    else
                    {
                        dCurr = Math.Max(Math.Abs(sres[i].Sweep.Start.Value), Math.Abs(sres[i].Sweep.Stop.Value));
                        dDelta = Math.Abs(sres[i].Sweep.Compliance.Value);
                        dMax = Math.Min(dMax, SmuPulseTimingTraits.VirtualSmu.Duration.GetMaxDurationForVolt(dCurr, dDelta));
                        if (dMax != SmuPulseTimingTraits.VirtualSmu.Duration.MaxValue)
                        {
                            dMax = Math.Min(dMax, dPeriod * 0.025);
                        }
                        dVDurationMax = Math.Min(dVDurationMax, dMax);
                    }
                }
            }
        }

        /// <summary>
        /// Same rule as for the primary sweep, applied to the single secondary sweep. It applies
        /// only when that sweep is enabled and pulsed.
        /// </summary>
        private void getSecondaryMaxDuration(double dPeriod, ref double dVDurationMax, ref double dIDurationMax)
        {
            SecondaryIvSweepSetup sres = this.sweep.Secondary;
            double dMax = SmuPulseTimingTraits.VirtualSmu.Duration.MaxValue;
            if (sres.Sweep.Enabled && sres.Sweep.Pulsed)
            {
                double dDelta = 0; double dCurr = 0;
                if (sres.Effective == SecondaryIvSweepSetup.SetupSwitch.Enabled)
                {
                    dDelta = Math.Max(Math.Abs(sres.Sweep.Start.Value), Math.Abs(sres.Sweep.Stop.Value));
                    dCurr = Math.Abs(sres.Sweep.Compliance.Value);
                    dMax = Math.Min(dMax, SmuPulseTimingTraits.VirtualSmu.Duration.GetMaxDurationForCurr(dDelta, dCurr));
                    if (dMax != SmuPulseTimingTraits.VirtualSmu.Duration.MaxValue)
                    {
                        dMax = Math.Min(dMax, dPeriod * 0.025);
                    }

                    dIDurationMax = Math.Min(dIDurationMax, dMax);

                }
                else
                {
                    dCurr = Math.Max(Math.Abs(sres.Sweep.Start.Value), Math.Abs(sres.Sweep.Stop.Value));
                    dDelta = Math.Abs(sres.Sweep.Compliance.Value);
                    dMax = Math.Min(dMax, SmuPulseTimingTraits.VirtualSmu.Duration.GetMaxDurationForVolt(dCurr, dDelta));
                    if (dMax != SmuPulseTimingTraits.VirtualSmu.Duration.MaxValue)
                    {
                        dMax = Math.Min(dMax, dPeriod * 0.025);
                    }
                    dVDurationMax = Math.Min(dVDurationMax, dMax);
                }
            }
        }

        /// <summary>
        /// Same rule for bias channels. Only SmuIvBiasSetup entries with a pulsed bias count, and
        /// other bias types are skipped.
        /// </summary>
        private void getBiasMaxDuration(double dPeriod, ref double dVDurationMax, ref double dIDurationMax)
        {
            BiasSetupSequence sbis = this.bias.Sequence;

            for (int i = 0; i < sbis.Count; i++)
            {
                SmuIvBiasSetup sbi = sbis[i] as SmuIvBiasSetup;

                if (sbi != null)
                {
                    if (sbi.Bias.Pulsed)
                    {
                        double dMax;

                        dMax = SmuPulseTimingTraits.VirtualSmu.Duration.MaxValue;

                        double dDelta = 0; 
                        double dCurr = 0; 
                        if (sbi.Effective == SmuIvBiasSetup.SetupSwitch.Enabled)
                        {
                            // Unlike the sweep case, the source value and the compliance are
                            // passed straight through to GetMaxDurationForCurr.
                            dCurr = Math.Abs(sbi.Bias.Source.Value);
                            dDelta = Math.Abs(sbi.Bias.Compliance.Value);
                            dMax = Math.Min(dMax, SmuPulseTimingTraits.VirtualSmu.Duration.GetMaxDurationForCurr(dCurr, dDelta));
                            if (dMax != SmuPulseTimingTraits.VirtualSmu.Duration.MaxValue)
                            {
                                dMax = Math.Min(dMax, dPeriod * 0.025);
                            }
                            dIDurationMax = Math.Min(dIDurationMax, dMax);
                        }
                        else
                        {
                            dDelta = Math.Abs(sbi.Bias.Source.Value);
                            dCurr = Math.Abs(sbi.Bias.Compliance.Value);
                            dMax = Math.Min(dMax, SmuPulseTimingTraits.VirtualSmu.Duration.GetMaxDurationForVolt(dDelta, dCurr));
                            if (dMax != SmuPulseTimingTraits.VirtualSmu.Duration.MaxValue)
                            {
                                dMax = Math.Min(dMax, dPeriod * 0.025);
                            }
                            dVDurationMax = Math.Min(dVDurationMax, dMax);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Checks pulse widths only in ADC monitor mode, so SwitchMonitorMode must run before this
        /// in InvokeMeasurement. Each limit starts at the smaller of the hardware maximum and the
        /// pulse period. Every pulsed primary, secondary and bias source can then only lower it.
        /// </summary>
        private void InspectPulseDutyCycle()
        {
            if (this.monitor.Mode != MultiChannelIvSweepMonitorSetup.Modes.ADC)
            {
                return;
            }

            SmuPulseApertureTimingInspector.Inspect(
              Context, this.adc.HsAdc, this.pulse);
            SmuPulsePeakTimingInspector.Inspect(
              Context, this.pulse);

            double dVDurationMax, dIDurationMax;
            // The voltage and current limits share one starting value. For example, a 5 ms period
            // with a larger hardware maximum starts both at 5 ms.
            dVDurationMax = dIDurationMax = Math.Min(SmuPulseTimingTraits.VirtualSmu.Duration.MaxValue, pulse.Period.Value);

            getPrimaryMaxDuration(pulse.Period.Value, ref dVDurationMax, ref dIDurationMax);

            getSecondaryMaxDuration(pulse.Period.Value, ref dVDurationMax, ref dIDurationMax);


            getBiasMaxDuration(pulse.Period.Value, ref dVDurationMax, ref dIDurationMax);

            SmuIvPulseChannelSetupSequence chs = this.pulse.Sequence;

            // Both maxima start at zero, so an empty pulse sequence never throws below.
            double dDurationIMax = 0, dDurationVMax=0;

            for (int i = 0; i < chs.Count; ++i)
            {
                // Channels whose setup switch is Disabled feed dDurationIMax, and all others feed
                // dDurationVMax.
                if (chs[i].Effective == SmuIvPulseChannelSetup.SetupSwitch.Disabled)
                {
                    if (dDurationIMax < chs[i].Pulse.Duration.Value)
                    {
                        dDurationIMax = chs[i].Pulse.Duration.Value;
                           
                    }
                }
                else
                {
                    if (dDurationVMax < chs[i].Pulse.Duration.Value)
                    {
                        dDurationVMax = chs[i].Pulse.Duration.Value;
                    }
                }            
            }

            // dDurationIMax is compared with the voltage limit and dDurationVMax with the current
            // limit. The exception reports the range from the hardware minimum to the limit that
            // was exceeded.
            if (dDurationIMax > dVDurationMax)
            {
                throw new SmuVPulseWidthOutOfRangeException(SmuPulseTimingTraits.VirtualSmu.Duration.MinValue, dVDurationMax);
            }

            if (dDurationVMax > dIDurationMax)
            {
                throw new SmuIPulseWidthOutOfRangeException(SmuPulseTimingTraits.VirtualSmu.Duration.MinValue, dIDurationMax);
            }
        }
        #endregion
        #endregion


        private const int feedTimeout = 1500;
        private const int waitingErrorTimeout = 100;

        protected MultiChannelPortSetup port;
        protected MultiChannelIvSweepSourceSetup sweep;
        protected MultiChannelBiasSetup bias;
        protected MultiChannelIvPulseSetup pulse;
        protected MultiChannelIvSweepMonitorSetup monitor;
        protected IvSweepTimingSetup timing;
        protected AdcSetup adc;
        protected WaitTimeSetup wait;
        protected MultiChannelSpguSetupStub spgu;
        protected SelectorSemiconductorRelaySetupStub selectorRelay;

        private InternalTrigger trigger;
        private IChannelDataReader sweepDataReader;
        private IChannelDataReader biasDataReader;
        private IChannelDataReader monitorDataReader;
        private NanDataGeneratorSet nanDataReader;


        private delegate bool FeedingMethod();
    }
}
