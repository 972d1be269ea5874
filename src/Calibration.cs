/*
 * Runs instrument calibration on one background thread, either itemized (each enabled
 * CalibrationItem in array order) or whole-run through RegularCalibration, which calls back into
 * the private Calibrate overload. Both start paths take calibrationMutex without waiting and
 * refuse to start while the worker thread is alive. Each start records the abort routine that
 * matches the run, so Abort stops the right thing. Item updates and start/stop transitions are
 * signalled through the two AutoResetEvents. An exception thrown on the worker is kept until
 * ThrowRuntimeException rethrows it on the caller's thread.
 */
using System;
using System.Threading;

using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions
{
    public class Calibration : Setup, ICalibration, Spa.Functions.ICalibration, IDisposable
    {
        public Calibration(Models.TelbeTo.Primitives.ISetupContext context)
            : base(context)
        {
            // Subscribing here means every item result change signals ResultUpdated, including
            // changes made outside a calibration run.
            this.items = CalibrationItem.CreateFullSet(context);
            foreach (CalibrationItem item in this.items) item.Updated += new EventHandler(AssertResultUpdate);
            this.stateChanged = new AutoResetEvent(false);
            this.resultUpdated = new AutoResetEvent(false);
            this.calibrationMutex = new Mutex();
            // An unstarted thread on an empty method has IsAlive false, so Calibrate, Abort and
            // Dispose can test the field before the first run without a null check.
            this.calibration = new Thread(new ThreadStart(Fallback));
            this.calibrating = false;
            this.abortionMutex = new Mutex();
            this.abortionMethod = new AbortionMethod(this.AbortItemizedCalibration);
            this.aborting = false;
            this.automation = new RegularCalibration(context, new RegularCalibration.Callback(this.Calibrate), this.items);
            this.portControl = new PortControl(context);
            this.exception = null;
        }

        ~Calibration()
        {
            this.Dispose(false);
        }

        public int Count
        {
            get { return this.items.Length; }
        }

        public ICalibrationItem this[int index]
        {
            get { return this.items[index]; }
        }

        public bool Calibrating
        {
            get { return calibrating; }
        }

        public AutoResetEvent StateChanged
        {
            get { return stateChanged; }
        }

        public AutoResetEvent ResultUpdated
        {
            get { return resultUpdated; }
        }

        IRegularCalibration ICalibration.Automation
        {
            get { return this.Automation; }
        }

        Spa.Functions.IRegularCalibration Spa.Functions.ICalibration.Automation
        {
            get { return this.Automation; }
        }

        public RegularCalibration Automation
        {
            get { return this.automation; }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public override void SetUp()
        {
            this.Calibrate();
        }

        /// <summary>
        /// Returns true only when it started a new worker. It returns false if another thread holds
        /// calibrationMutex at that instant or a calibration is still running.
        /// </summary>
        public bool Calibrate()
        {
            if (this.calibrationMutex.WaitOne(TimeSpan.Zero, false))
            {
                try
                {
                    if (this.calibration.IsAlive) return false;
                    // The abort routine and flags are reset before Start. An Abort arriving as
                    // soon as the thread runs then uses the itemized routine and is not refused
                    // because of a stale aborting flag.
                    this.abortionMethod = new AbortionMethod(this.AbortItemizedCalibration);
                    this.aborting = false;
                    this.exception = null;
                    this.calibration = new Thread(new ThreadStart(this.InvokeItemizedCalibration));
                    this.calibration.Start();
                    return true;
                }
                finally
                {
                    this.calibrationMutex.ReleaseMutex();
                }
            }
            else return false;
        }

        /// <summary>
        /// Ignored while another thread is inside Abort, while the run is already being aborted, or
        /// when no worker is alive. The aborting flag is only cleared when the next run starts.
        /// </summary>
        public void Abort()
        {
            if (this.abortionMutex.WaitOne(TimeSpan.Zero, false))
            {
                try
                {
                    if (this.aborting || !this.calibration.IsAlive) return;
                    this.aborting = true;
                    this.abortionMethod.Invoke();
                }
                finally
                {
                    this.abortionMutex.ReleaseMutex();
                }
            }

        }

        public void ThrowRuntimeException()
        {
            try
            {
                // The stored exception is thrown only once, because the finally clears it; a later
                // call goes on to Cuio.AssertOnline instead.
                if (this.exception != null)
                {
                    throw this.exception;
                }
                this.Context.Cuio.AssertOnline();
            }
            finally
            {
                this.exception = null;
            }
        }

        /// <summary>
        /// Only the explicit Dispose path releases anything; the finalizer's call with false does
        /// nothing.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // Waits without a timeout, so disposal blocks while another thread is starting
                    // a run. ObjectDisposedException from a mutex closed by an earlier Dispose is
                    // swallowed below.
                    this.calibrationMutex.WaitOne();
                    try
                    {
                        if (this.calibration.IsAlive)
                        {
                            // Thread.Abort raises ThreadAbortException on the worker, whose
                            // finally blocks still idle the ports and signal the end of the run;
                            // Join waits for them to finish.
                            this.calibration.Abort();
                            this.calibration.Join();
                        }
                    }
                    catch (ThreadStateException)
                    {
                    }
                    finally
                    {
                        this.calibrationMutex.ReleaseMutex();
                    }
                }
                catch (ObjectDisposedException)
                {
                }
                this.automation.Dispose();
                this.abortionMutex.Close();
                this.calibrationMutex.Close();
                this.resultUpdated.Close();
                this.stateChanged.Close();
            }
        }

        private void InvokeItemizedCalibration()
        {
            // Calibrating becomes true and StateChanged is set before results are cleared. The
            // outer finally guarantees the false transition and a second signal even if the run
            // throws.
            this.AssertCalibrating(true);
            try
            {
                try
                {
                    this.ClearResults();
                    try
                    {
                        // aborting is checked before each item, so an abort lets the current item
                        // stop by its own flag and skips every later item. Example: with items A,
                        // B, C and an abort during B, B stops and C never starts.
                        for (int i = 0; (i < this.items.Length) && !aborting; i++)
                        {
                            if (this.items[i].Enabled) this.items[i].Calibrate();
                        }
                    }
                    finally
                    {
                        // Ports are returned to idle whether the loop finished, was aborted or
                        // threw.
                        this.portControl.Idle();
                    }
                }
                catch (Exception e)
                {
                    // The exception is kept because it happens on the worker thread;
                    // ThrowRuntimeException hands it to the caller.
                    this.exception = e;
                }
            }
            finally
            {
                this.AssertCalibrating(false);
            }
        }

        private void AbortItemizedCalibration()
        {
            // Each item ignores Abort unless it is calibrating, so only the active item reacts.
            foreach (CalibrationItem item in this.items) item.Abort();
        }

        /// <summary>
        /// Callback handed to RegularCalibration. It follows the same start rules as the public
        /// Calibrate but gives no result on refusal and installs the regular abort routine.
        /// </summary>
        private void Calibrate(RegularCalibration cal)
        {
            if (this.calibrationMutex.WaitOne(TimeSpan.Zero, false))
            {
                try
                {
                    if (this.calibration.IsAlive) return;
                    this.abortionMethod = new AbortionMethod(this.AbortRegularCalibration);
                    this.aborting = false;
                    this.exception = null;
                    this.calibration = new Thread(new ThreadStart(this.InvokeRegularCalibration));
                    this.calibration.Start();
                }
                finally
                {
                    this.calibrationMutex.ReleaseMutex();
                }
            }
        }

        private void InvokeRegularCalibration()
        {
            this.AssertCalibrating(true);
            try
            {
                try
                {
                    this.ClearResults();
                    try
                    {
                        this.automation.Calibrate();
                    }
                    finally
                    {
                        this.portControl.Idle();
                    }
                }
                catch (Exception e)
                {
                    this.exception = e;
                }
            }
            finally
            {
                this.AssertCalibrating(false);
            }
        }

        private void AbortRegularCalibration()
        {
            this.automation.Abort();
        }

        private void AssertCalibrating(bool calibrating)
        {
            // The flag is written before the event is set, so a waiter woken by StateChanged reads
            // the new value through the volatile field.
            this.calibrating = calibrating;
            this.stateChanged.Set();
        }

        private void AssertResultUpdate(object sender, EventArgs args)
        {
            this.resultUpdated.Set();
        }

        /// <summary>
        /// Each item's handler is detached while it is cleared, so clearing N items gives one
        /// ResultUpdated signal instead of N. Detaching works because delegates built from the same
        /// method and instance compare equal.
        /// </summary>
        private void ClearResults()
        {
            foreach (CalibrationItem item in this.items)
            {
                item.Updated -= new EventHandler(AssertResultUpdate);
                item.Clear();
                item.Updated += new EventHandler(AssertResultUpdate);
            }
            this.resultUpdated.Set();
        }

        /// <summary>
        /// Serves only as the body of the placeholder thread built in the constructor.
        /// </summary>
        private static void Fallback() { }

        CalibrationItem[] items;
        AutoResetEvent stateChanged;
        AutoResetEvent resultUpdated;
        Mutex calibrationMutex;
        Thread calibration;
        volatile bool calibrating;
        Mutex abortionMutex;
        AbortionMethod abortionMethod;
        volatile bool aborting;
        RegularCalibration automation;
        PortControl portControl;
        Exception exception;

        private delegate void AbortionMethod();

    }
}
