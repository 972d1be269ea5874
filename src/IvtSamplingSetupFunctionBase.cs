/*
 * Runs a timed sampling measurement that applies bias through one set of setups and reads sampled,
 * bias and monitor values through others. A derived class supplies eight setup objects, which are
 * preset and linked to each other. SelectData, or GetData on first use, builds one data reader per
 * source, plus a NaN generator for selected descriptors no source supplies. InvokeMeasurement sets
 * up the port, relays, sampling, wait, ADC and SPGU, then configures bias, monitor and trigger
 * wiring. Feed then reads rows until the data ends, an error is asserted or an abort arrives.
 * AbortMeasurement and Feed share a lock on the trigger, so an abort never lands in the middle of
 * reading a row.
 */
using System;
using System.Threading;
using System.Collections;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions
{
    using Spa.Functions;
    using Spa.Functions.ServiceInterface;

    using Primitives;
    using Spa.Primitives;
    using Intrinsics;

    using Agilent.B1500.DataModels;
    using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
    using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
    using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
    using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;
    using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives.ServiceInterface;

    public abstract class IvtSamplingSetupFunctionBase : MeasurementFunction, IIvtSamplingSetupFunction
    {
        /// <summary>
        /// Passed to every reader's Read call in Feed as its timeout; a Read that runs past it
        /// raises the bus TimeoutException handled in Feed.
        /// </summary>
        private const int feedTimeout = 3000;
        /// <summary>
        /// Upper bound, in milliseconds, on how long WindUpMeasurement polls for an asserted error
        /// after an abort.
        /// </summary>
        private const int waitingErrorTimeout = 100;

        /// <summary>
        /// The setups are owned by this function: the copy constructor clones each one rather than
        /// sharing it.
        /// </summary>
        protected MultiChannelPortSetup port;
        protected SmuSamplingSetup sampling;
        protected MultiChannelBiasSetup bias;
        protected IvtSamplingMonitorSetup monitor;
        protected AdcSetup adc;
        protected WaitTimeSetup wait;
        protected MultiChannelSpguSetupStub spgu;
        protected SelectorSemiconductorRelaySetupStub selectorRelay;

        /// <summary>
        /// Also serves as the lock object shared by AbortMeasurement and the read section of Feed.
        /// </summary>
        private InternalTrigger trigger;

        /// <summary>
        /// Null until SelectData or SecureDataReaders builds them; Feed and GetData depend on all
        /// four being set.
        /// </summary>
        private IChannelDataReader samplingDataReader;
        private IChannelDataReader biasDataReader;
        private IChannelDataReader monitorDataReader;
        private NanDataGeneratorSet nanDataReader;

        protected IvtSamplingSetupFunctionBase(ISetupContext context,
                                               MultiChannelPortSetup port,
                                               SmuSamplingSetup sampling,
                                               MultiChannelBiasSetup bias,
                                               IvtSamplingMonitorSetup monitor,
                                               AdcSetup adc,
                                               WaitTimeSetup wait,
                                               MultiChannelSpguSetupStub spgu,
                                               SelectorSemiconductorRelaySetupStub selectorRelay)
                : base(context)
        {
            // Rejects any null setup before presetting any of them, so a failure leaves no setup
            // half-initialized.
            Throw.ForNullArgs(port, sampling, bias, monitor, adc, wait, spgu, selectorRelay);
            (this.port = port).Preset(context);
            (this.sampling = sampling).Preset(context);
            (this.bias = bias).Preset(context);
            (this.monitor = monitor).Preset(context);
            (this.adc = adc).Preset(context);
            (this.wait = wait).Preset(context);
            (this.spgu = spgu).Preset(context);
            (this.selectorRelay = selectorRelay).Preset(context);
            // Links monitor to sampling, sampling to bias and SPGU to bias, so these setups can
            // consult one another's settings.
            this.monitor.Associate(this.sampling);
            this.sampling.Associate(this.bias);
            this.spgu.Associate(this.bias);
            this.trigger = new InternalTrigger(context);
            this.samplingDataReader = null;
            this.biasDataReader = null;
            this.monitorDataReader = null;
            this.nanDataReader = null;
        }

        /// <summary>
        /// Produces an independent copy: each setup is cloned and the clones are linked to each
        /// other, so the copy never points at the source's setups. Readers are not copied and are
        /// rebuilt on demand.
        /// </summary>
        protected IvtSamplingSetupFunctionBase(IvtSamplingSetupFunctionBase x) : base(x)
        {
            this.port = (MultiChannelPortSetup)x.port.Clone();
            this.sampling = (SmuSamplingSetup)x.sampling.Clone();
            this.bias = (MultiChannelBiasSetup)x.bias.Clone();
            this.monitor = (IvtSamplingMonitorSetup)x.monitor.Clone();
            this.adc = (AdcSetup)x.adc.Clone();
            this.wait = (WaitTimeSetup)x.wait.Clone();
            this.spgu = (MultiChannelSpguSetupStub)x.spgu.Clone();
            this.selectorRelay = (SelectorSemiconductorRelaySetupStub)x.selectorRelay.Clone();
            this.monitor.Associate(this.sampling);
            this.sampling.Associate(this.bias);
            this.spgu.Associate(this.bias);
            this.trigger = new InternalTrigger(this.Context);
            this.samplingDataReader = null;
            this.biasDataReader = null;
            this.monitorDataReader = null;
            this.nanDataReader = null;
        }

        /// <summary>
        /// Each setup is exposed twice, once through the interface type and once as its concrete
        /// type; both return the same field.
        /// </summary>
        IMultiChannelPortSetup IIvtSamplingSetupFunction.Port
        {
            get
            {
                return this.port;
            }
        }

        public MultiChannelPortSetup Port
        {
            get
            {
                return this.port;
            }
        }

        ISmuSamplingSetup IIvtSamplingSetupFunction.Sampling
        {
            get
            {
                return this.sampling;
            }
        }

        public SmuSamplingSetup Sampling
        {
            get
            {
                return this.sampling;
            }
        }

        IMultiChannelBiasSetup IIvtSamplingSetupFunction.Bias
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

        IIvtSamplingMonitorSetup IIvtSamplingSetupFunction.Monitor
        {
            get
            {
                return this.monitor;
            }
        }

        public IvtSamplingMonitorSetup Monitor
        {
            get
            {
                return this.monitor;
            }
        }

        IAdcSetup IIvtSamplingSetupFunction.Adc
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

        IWaitTimeSetup IIvtSamplingSetupFunction.Wait
        {
            get
            {
                return this.wait;
            }
        }

        public WaitTimeSetup Wait {
            get {
                return this.wait;
            }
        }

        IMultiChannelSpguSetup IIvtSamplingSetupFunction.Spgu {
            get {
                return this.spgu;
            }
        }

        public MultiChannelSpguSetupStub Spgu {
            get {
                return this.spgu;
            }
        }

        ISelectorSemiconductorRelaySetup IIvtSamplingSetupFunction.SelectorRelay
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

        public override void Preset(ISetupContext context)
        {
            base.Preset(context);
            // The private Preset presets every setup and the trigger using the Context property,
            // not the context argument.
            this.Preset();
        }

        /// <summary>
        ///   <para>
        ///     Inspects setups in advance that can turn faulty and interrupt measurements. 
        ///   </para>
        ///   <para>
        ///     This method checks setups as follows:
        ///   </para>
        ///   <list type="bullet">
        ///     <item description="source range offering">
        ///     <description>
        ///       Source range offering: Checks if a bias setup can offer a source range setting.
        ///       (see Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives.ChannelBiasSetup.Inspect)
        ///     </description>
        ///     </item>
        ///   </list>
        /// </summary>
        public void InspectSetups()
        {
            this.bias.Inspect();
        }

        /// <summary>
        /// Lists the data every source can supply, in the order sampling, bias, then monitor time
        /// stamps, without building any readers.
        /// </summary>
        public override DatumDescriptorSet CollectData()
        {
            DatumDescriptorSet buffer = new DatumDescriptorSet();
            sampling.CollectData(buffer);
            bias.CollectData(buffer);
            monitor.CollectTimeStampData(buffer);
            return buffer;
        }

        public override void SelectData(DatumDescriptorSet selection)
        {
            Verify.NotNull(selection);   
            // Replaces any readers built earlier, so the selection made last is the one Feed
            // reads.
            CreateDataReaders(selection);
        }

        public override DatumDescriptorSet GetData()
        {
            // If no selection has been made yet, this builds readers from the first bias sequence
            // entry's data before the descriptors are listed.
            this.SecureDataReaders();
            DatumDescriptorSet buffer = new DatumDescriptorSet();
            // The descriptor order (sampling, bias, monitor, NaN) matches the column offsets Feed
            // uses when it fills each row.
            if (this.samplingDataReader != null) { Collect(buffer, this.samplingDataReader); }
            if (this.biasDataReader != null) { Collect(buffer, this.biasDataReader); }
            if (this.monitorDataReader != null) { Collect(buffer, this.monitorDataReader); }
            if (this.nanDataReader != null) { Collect(buffer, this.nanDataReader); }
            return buffer;
        }

        /// <summary>
        /// Used when every bias and monitor channel sits on one frame. For each bias channel, two
        /// source commands go to that channel's frame; for each monitor channel, two sense commands
        /// do. Each command object is reused with its Channel reassigned before every write.
        /// </summary>
        private void applyAutomaticInternalArm(ChannelCollection bias, ChannelCollection monitor)
        {
            ArmTranSourAint armTranSrcAint = new ArmTranSourAint();
            SourToutStatOff statusToutStatOff = new SourToutStatOff();
            int frmInx;
            foreach (Channel ch in bias)
            {
                frmInx = ch.FrameIndex;

                armTranSrcAint.Channel = statusToutStatOff.Channel = ch;

                Context.Cuios[frmInx].Write(armTranSrcAint);
                Context.Cuios[frmInx].Write(statusToutStatOff);
            }

            {
                ArmAcqSourAint armAcqSrcAint = new ArmAcqSourAint();
                {
                    SensToutStatOff sensToutStatOff = new SensToutStatOff();
                    foreach (Channel ch in monitor)
                    {
                        frmInx = ch.FrameIndex;

                        armAcqSrcAint.Channel = sensToutStatOff.Channel = ch;

                        Context.Cuios[frmInx].Write(armAcqSrcAint);
                        Context.Cuios[frmInx].Write(sensToutStatOff);
                    }
                }
                
            }
        }

        /// <summary>
        /// Works out which frames hold bias channels and which hold monitor channels, each frame
        /// counted once. Example: bias channels on frames 0 and 0 with a monitor channel on frame 0
        /// give one frame each and use internal arm; moving the monitor channel to frame 1 makes
        /// the lists differ and selects the main trigger.
        /// </summary>
        private void applyTo()
        {

            ChannelCollection biasChannels = bias.CollectChannels();
            ChannelCollection monitorChannels = monitor.Sequence.GetMonitoredChannels();

            ArrayList biasPosts = new ArrayList();
            ArrayList monitorPosts = new ArrayList();
            int frmInx;
            foreach (Channel ch in biasChannels)
            {
                frmInx = ch.FrameIndex;
                if (!biasPosts.Contains(frmInx))
                {
                    biasPosts.Add(frmInx);
                }
            }

            foreach (Channel ch in monitorChannels)
            {
                frmInx = ch.FrameIndex;
                if (!monitorPosts.Contains(frmInx))
                {
                    monitorPosts.Add(frmInx);
                }
            }

            // No channels should be specified for bias.
            if (biasPosts.Count == 0 || monitorPosts.Count == 0) { return; }

            // Use the main trigger for setups other than internal arm.
            // When there are more than one I/O port is involved
            // in a measurement setting, use the main trigger.
            if (biasPosts.Count == 1 && monitorPosts.Count == 1
                && (int)biasPosts[0] == (int)monitorPosts[0])
            {
                applyAutomaticInternalArm(biasChannels, monitorChannels);
            }
            else
            {
                applyMainTrigger(biasChannels, monitorChannels);
            }            
        }

        /// <summary>
        /// Marks every frame holding a bias or monitor channel, writes one command to frame 0, then
        /// writes one of two input commands to each frame below both MaxFrames and the Cuios count,
        /// chosen by whether that frame was marked.
        /// </summary>
        private void applyMainTrigger(ChannelCollection bias, ChannelCollection monitor)
        {            
            // Indexed by FrameIndex, so every channel's frame index must be below MaxFrames.
            bool[] isSmuContained = new bool[ModuleSlot.MaxFrames];
            
            for ( int i = 0; i < isSmuContained.Length; i++ ) {
                isSmuContained[i] = false;
            }

            int frmInx;
            foreach (Channel ch in monitor) {
                frmInx = ch.FrameIndex;
                isSmuContained[frmInx] = true;
            }

            foreach (Channel ch in bias) {
                frmInx = ch.FrameIndex;
                isSmuContained[frmInx] = true;                
            }

            {
                SourDigExtFuncDio cmd = new SourDigExtFuncDio(1);
                Context.Cuios[0].Write(cmd);                          // All SMU on FL requires when it uses external trigger

                {
                    
                    {
                        int i;
                        for (i = 0; i < ModuleSlot.MaxFrames; i++)
                        {
                            if (i < Context.Cuios.Count)
                            {
                                if (isSmuContained[i]) // Enable port where bias or monitor SMU is added.
                                {
                                    SourDigExtFuncTinp triggerInputCmd = new SourDigExtFuncTinp(2);
                                    Context.Cuios[i].Write(triggerInputCmd);                                    
                                }
                                else // Disable port where doesn't bias nor monitor SMU
                                {
                                    SourDigExtFuncDinp digitalInputCmd = new SourDigExtFuncDinp(2);
                                    Context.Cuios[i].Write(digitalInputCmd);                                    
                                }
                            }
                        }
                    }
                }
            }
            
        }

        /// <summary>
        /// The nested finally blocks undo setup in reverse: the queue is closed, then the port is
        /// stabilized unless bias is retained, and SinkData(null) always runs last, even on an
        /// abort or an exception.
        /// </summary>
        protected override bool InvokeMeasurement() {

            try { 
                this.SecureDataReaders(); 
                // Clears stale errors and buffers first, so the ThrowOnError checks below report
                // only this measurement's problems.
                this.Context.Cuios.ClearAllErrors();
                this.Context.Cuios.ClearAllBuffers();
                port.SetUp();
                // With BiasRetentive set, the port is retained here and is not stabilized in the
                // finally block below.
                if ( sampling.BiasRetentive ) { port.Retain(); }
                try {
                    selectorRelay.SetUp();
                    selectorRelay.ThrowOnError();
                    sampling.SetUp();
                    sampling.ThrowOnError();
                    wait.SetUp();
                    wait.ThrowOnError();
                    adc.SetMonitorChannels(monitor.Sequence.GetMonitoredChannels());
                    adc.SetUp();
                    adc.ThrowOnError();
                    spgu.SetUp();
                    spgu.ThrowOnError();
                    // Returns before the queue is opened, so an abort during the earlier setups
                    // skips bias, monitor and trigger setup.
                    if ( Aborting ) { return false; }
                    // Bias, monitor and trigger setup, and Feed itself, all run between OpenQueue
                    // and CloseQueue; Feed calls FlushAllQueues once the trigger is configured.
                    Context.Cuio.OpenQueue();                
                    try {
                        this.bias.SetUp();
                        // Trigger wiring for bias and monitor must follow their SetUp calls;
                        // applyTo then chooses internal arm or the main trigger from the channels
                        // they hold.
                        this.bias.ApplyTriggerForSampling(this.sampling);
                        this.bias.ThrowOnError();
                        this.monitor.SetUp();
                        this.monitor.ApplyTriggerForSampling();
                        this.monitor.ThrowOnError();
                        this.applyTo();
                        if ( Aborting ) { return false; }
                        return Feed();
                    }
                    finally { Context.Cuio.CloseQueue(); }
                }
                finally { 
                    if ( !sampling.BiasRetentive ) { port.Stabilize(); }
                }
            }
            finally { SinkData(null); }
        }

        protected override void AbortMeasurement() {
            // Takes the same lock as Feed's read section, so it waits for any row being read
            // before aborting the trigger.
            lock ( trigger ) { trigger.Abort(); }
        }

        /// <summary>
        /// After an abort, polls for an asserted error with doubling sleeps. Trace with the 100 ms
        /// bound: sleeps of 1, 2, 4, 8, 16, 32 and 64 ms bring the wait to 127 ms, which ends the
        /// loop; an asserted error ends it sooner.
        /// </summary>
        protected override void WindUpMeasurement()
        {
            if (Aborting)
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(waitingErrorTimeout);
                TimeSpan waiting = TimeSpan.FromMilliseconds(1);
                TimeSpan waited = TimeSpan.Zero;
                while ( waited <= timeout )
                {
                    Thread.Sleep(waiting);
                    waited += waiting;
                    // The step stops growing once it reaches the bound, so after a sleep of 64 ms
                    // the next step is 128 ms and the loop condition ends the poll.
                    waiting += waiting < timeout ? waiting : TimeSpan.Zero;
                    if ( ErrorAsserted ) { break; }
                }
            }            
        }

        protected override ErrorCode[] GetErrorMask() {
            // No error codes are masked for this function.
            return new ErrorCode[] {};
        }

        private void Preset() {
            port.Preset(Context);
            sampling.Preset(Context);
            bias.Preset(Context);
            monitor.Preset(Context);
            adc.Preset(Context);
            wait.Preset(Context);
            spgu.Preset(Context);
            selectorRelay.Preset(Context);
            trigger.Preset(Context);
        }

        /// <summary>
        /// Writes count NaN values starting at offset, so that one source's columns hold defined
        /// values when it has no reading for a row.
        /// </summary>
        private void fillNan(IQualifiedDouble[] buffer, int offset, int count)
        {
            for (int i=0; i<count; i++) { buffer[offset+i] = new QualifiedDouble(Double.NaN); }
        }

        /// <summary>
        /// Every row is one array holding all the columns. Example: with 2 sampling, 3 bias, 4
        /// monitor and 1 NaN descriptors, bias starts at 2, monitor at 5, the NaN column sits at 9
        /// and the array length is 10. The same array is refilled for each row.
        /// </summary>
        private Boolean Feed() {
            int samplingDataStart = 0;
            int biasDataStart = samplingDataStart + samplingDataReader.DatumDscrs.Count;
            int monitorDataStart = biasDataStart + biasDataReader.DatumDscrs.Count;
            IQualifiedDouble[] readings = new IQualifiedDouble[samplingDataReader.DatumDscrs.Count + biasDataReader.DatumDscrs.Count + monitorDataReader.DatumDscrs.Count + nanDataReader.DatumDscrs.Count];
            // The trigger is started and the queues flushed before errors are checked; on an error
            // the trigger is aborted before the exception is rethrown.
            trigger.Trigger(true, this.bias.CollectChannels(), this.monitor.Sequence.GetMonitoredChannels());
            Context.Cuios.FlushAllQueues();
            try {this.trigger.ThrowOnErrorNoClearBuffer(); }
            catch (GenericSetupException x) {this.trigger.Abort(); throw x; }
            // Reading starts only after this assertion, so the loop below waits on data produced
            // from this point on.
            this.bias.AssertDioTrigger();                       // Asserting trigger for sampling and bias setup
            int feededData = 0;

            while (true) {
                try
                {
                    lock (trigger)
                    {
                        if (Aborting) { break; }
                        // When monitor data has ended or a monitor read fails, its columns become
                        // NaN and the row still goes on. The loop ends only once SampleCount rows
                        // have been sunk; for example, with SampleCount 5, it stops after 5 rows.
                        if (!monitorDataReader.DataEnded)
                        {
                            if (monitorDataReader.Read(feedTimeout, readings, monitorDataStart) < 0)
                            {
                                fillNan(readings, monitorDataStart, monitorDataReader.DatumDscrs.Count);
                                if (feededData >= this.sampling.SampleCount) { break; }
                            }
                        }
                        else
                        {
                            fillNan(readings, monitorDataStart, monitorDataReader.DatumDscrs.Count);
                            if (feededData >= this.sampling.SampleCount) { break; }
                        }
                        
                        // A negative result from either the sampling or the bias reader ends the
                        // loop without sinking the current row.
                        if (samplingDataReader.Read(feedTimeout, readings, samplingDataStart) < 0) { break; }
                        if (biasDataReader.Read(feedTimeout, readings, biasDataStart) < 0) { break; }
                    }
                    // The NaN columns come after the monitor columns, as GetData's descriptor
                    // order lays them out.
                    this.nanDataReader.Read(readings, monitorDataStart + monitorDataReader.DatumDscrs.Count);
                    // A negative result from SinkData stops the measurement: the trigger is
                    // aborted but true is returned.
                    if (SinkData(readings) < 0) { this.trigger.Abort(); return true; }
                    feededData = feededData + 1;
                }
                catch (Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException)
                {
                    // A timeout after any reader has reported the end of data is treated as normal
                    // completion. A timeout with an error asserted also leaves the loop, for the
                    // trigger error check and abort below. Any other timeout retries.
                    if (monitorDataReader.DataEnded || samplingDataReader.DataEnded || biasDataReader.DataEnded) { break; }
                    if (ErrorAsserted) { break; }
                }
                // An abort seen inside the lock leaves the loop through the final trigger error
                // check, while one seen here aborts the trigger and returns false.
                if (Aborting) { this.trigger.Abort(); return false; }
            }
            // The trigger is aborted whether or not the error check throws, and the port is waited
            // on only when it passes.
            try { this.trigger.ThrowOnErrorNoClearBuffer(); }
            finally { this.trigger.Abort(); }
            this.port.WaitForCompletion();
            return true; 
        }

        /// <summary>
        /// Requires at least one bias sequence entry; otherwise it throws
        /// IvtSamplingMonitoringException, even when readers already exist. If any reader is
        /// missing, all of them are rebuilt from that entry's data.
        /// </summary>
        private void SecureDataReaders() {
            if(this.bias.Sequence.Count == 0) { throw new IvtSamplingMonitoringException(); }
            if (      this.samplingDataReader == null
                   || this.biasDataReader == null
                   || this.monitorDataReader == null
                   || this.nanDataReader == null )
            {
                DatumDescriptorSet selection = new DatumDescriptorSet();
                this.bias.Sequence[0].CollectData(selection);
                this.CreateDataReaders(selection);
            }
        }

        /// <summary>
        /// The source range is confined before the readers are built. Each setup picks the
        /// descriptors it can supply, and any selected descriptor claimed by none of the three goes
        /// to the NaN generator, so every selected descriptor gets a column.
        /// </summary>
        private void CreateDataReaders(DatumDescriptorSet selection) {
            this.bias.ConfineSourceRange();
            this.samplingDataReader = this.sampling.SelectData(selection);
            this.biasDataReader = this.bias.SelectData(selection);
            this.monitorDataReader = this.monitor.SelectData(selection);
            DatumDescriptorSet nanSelection = new DatumDescriptorSet();
            for (int i=0; i<selection.Count; i++) {
                DatumDescriptor dscr = selection[i];
                if ( this.monitorDataReader.DatumDscrs.IndexOf(dscr) < 0
                     && this.samplingDataReader.DatumDscrs.IndexOf(dscr) < 0
                     && this.biasDataReader.DatumDscrs.IndexOf(dscr) < 0 ) {
                    nanSelection.Add(dscr);
                }
            }
            this.nanDataReader = new NanDataGeneratorSet(nanSelection);
        }

        /// <summary>
        /// Turns any ArgumentException from Add into DuplicateDataNameException carrying the
        /// descriptor's name. Descriptors added before the failing one stay in the buffer.
        /// </summary>
        private static void Collect(DatumDescriptorSet buffer, IChannelDataReader reader) {
            DatumDescriptorSet dscrs = reader.CloneDatumDscrs();
            for (int i=0; i<dscrs.Count; i++) {
                try { buffer.Add(dscrs[i]); }
                catch (ArgumentException) { throw new DuplicateDataNameException(dscrs[i].Name); }
            }
        }

        /// <summary>
        /// Same as the reader overload, applied to the NaN generator's descriptors.
        /// </summary>
        private static void Collect(DatumDescriptorSet buffer, NanDataGeneratorSet reader) {
            DatumDescriptorSet dscrs = reader.CloneDatumDscrs();
            for (int i=0; i<dscrs.Count; i++) {
                try { buffer.Add(dscrs[i]); }
                catch (ArgumentException) { throw new DuplicateDataNameException(dscrs[i].Name); }
            }
        }
    }
}
