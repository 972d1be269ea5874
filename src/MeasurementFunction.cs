/*
 * Abstract base for measurements run on the controller. Invoke takes a trigger mutex without
 * waiting, resets the queue, runs the subclass's InvokeMeasurement and then always its
 * WindUpMeasurement, listening for controller error events throughout. Afterwards it stops
 * listening, throws through Setup.ThrowOnError with the subclass's error mask, and clears all
 * controller errors. Abort uses its own mutex, so another thread can call it during Invoke to set
 * Aborting and call AbortMeasurement. Results leave through replaceable sink delegates that by
 * default discard everything.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Threading;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;
using Agilent.B1500.InterOpModels;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions
{
    public abstract class MeasurementFunction : AutoMarshalByRefObject, Spa.Functions.IMeasurementFunction, ICloneable
    {
        public bool Running
        {
            get
            {
                // Mutex ownership is per thread and recursive, so this reports true only to
                // threads other than the one inside Invoke. On that thread WaitOne succeeds, and
                // the release below undoes it.
                if (!this.triggerMutex.WaitOne(0, false)) return true;
                this.triggerMutex.ReleaseMutex();
                return false;
            }
        }

        public Models.TelbeTo.Primitives.ISetupContext Context
        {
            get      { return this.context; }
        }

        protected bool Aborting { get { return this.aborting; } }
        protected bool ErrorAsserted { get { return this.errorAsserted; } }
        public virtual int Var2Count { get { return 0; } }

        public abstract object Clone();
        public abstract DatumDescriptorSet CollectData();
        public abstract void SelectData(DatumDescriptorSet data);
        public abstract DatumDescriptorSet GetData();

        /// <summary>
        /// Replaces the context after the null check and keeps the mutexes, flags and sinks.
        /// </summary>
        public virtual void Preset(Models.TelbeTo.Primitives.ISetupContext context)
        {
            Throw.ForNull(context);
            this.context = context;
        }

        public void SetDataSinker(DataSinkingMethod dataSinker)
        {
            // Passing null restores the fallback, which takes nothing and returns 0, so SinkData
            // never calls a null delegate.
            this.dataSinker = (dataSinker == null) ? new DataSinkingMethod(Fallback) : dataSinker;
        }

        public void SetBulkyDataSinker(BulkyDataSinkingMethod bulkyDataSinker)
        {
            this.bulkyDataSinker = (bulkyDataSinker == null) ? new BulkyDataSinkingMethod(Fallback) : bulkyDataSinker;
        }

        /// <summary>
        /// When another thread holds the trigger mutex, this returns true at once without
        /// measuring. Otherwise the result comes from InvokeMeasurement.
        /// </summary>
        public bool Invoke()
        {
            if (this.triggerMutex.WaitOne(0, false))
            {
                try
                {
                    this.aborting = false;
                    this.errorAsserted = false;
                    this.EnableRuntimeErrorHandling();
                    try
                    {
                        context.Cuio.ResetQueue();
                        try
                        {
                            return this.InvokeMeasurement();
                        }
                        finally
                        {
                            // WindUpMeasurement runs whether the measurement returned, was aborted
                            // or threw.
                            this.WindUpMeasurement();
                        }
                    }
                    finally
                    {
                        this.DisableRuntimeErrorHandling();
                        this.errorAsserted = false;
                        this.aborting = false;
                        // AssertNoError runs last and may throw. An exception thrown here replaces
                        // any exception still leaving InvokeMeasurement.
                        AssertNoError();
                    }
                }
                finally
                {
                    this.triggerMutex.ReleaseMutex();
                }
            }
            return true;
        }

        public void Abort()
        {
            if (this.abortMutex.WaitOne(0, false))
            {
                try
                {
                    // The flag is set before AbortMeasurement, so the subclass sees Aborting as
                    // soon as it is told to stop. Invoke resets the flag at start and end, so an
                    // Abort with no run in progress has no lasting effect.
                    this.aborting = true;
                    this.AbortMeasurement();
                }
                finally
                {
                    this.abortMutex.ReleaseMutex();
                }
            }
        }

        protected MeasurementFunction(Models.TelbeTo.Primitives.ISetupContext context)
        {
            Throw.ForNull(context);
            this.context = context;
            this.triggerMutex = new Mutex();
            this.abortMutex = new Mutex();
            this.aborting = false;
            this.errorAsserted = false;
            this.dataSinker = new DataSinkingMethod(Fallback);
            this.bulkyDataSinker = new BulkyDataSinkingMethod(Fallback);
        }

        /// <summary>
        /// A clone shares the context but gets fresh mutexes, cleared flags and fallback sinks. It
        /// therefore runs and aborts on its own and sinks nothing until new sinkers are set.
        /// </summary>
        protected MeasurementFunction(MeasurementFunction x)
        {
            this.context = x.context;
            this.triggerMutex = new Mutex();
            this.abortMutex = new Mutex();
            this.aborting = false;
            this.errorAsserted = false;
            this.dataSinker = new DataSinkingMethod(Fallback);
            this.bulkyDataSinker = new BulkyDataSinkingMethod(Fallback);
        }

        protected int SinkData(IQualifiedDouble[] buffer)
        {
            return this.dataSinker(buffer);
        }

        protected int SinkBulkyData(IQualifiedDouble[][] buffer, bool flushing)
        {
            return this.bulkyDataSinker(buffer, flushing);
        }

        /// <summary>
        /// Null by default; subclasses return codes to pass to Setup.ThrowOnError after each run.
        /// </summary>
        protected virtual ErrorCode[] GetErrorMask()
        {
            return null;
        }

        protected abstract bool InvokeMeasurement();

        protected abstract void AbortMeasurement();

        protected abstract void WindUpMeasurement();

        private void EnableRuntimeErrorHandling()
        {
            // Subscribed only while Invoke runs, so ErrorAsserted reflects error events raised
            // during the current measurement.
            this.context.Cuio.ErrorOccurred += new EventHandler(this.AssertError);
        }

        private void DisableRuntimeErrorHandling()
        {
            this.context.Cuio.ErrorOccurred -= new EventHandler(this.AssertError);
        }

        private void AssertError(object sender, EventArgs args)
        {
            this.errorAsserted = true;
        }

        private void AssertNoError()
        {
            Setup.ThrowOnError(this.context, this.GetErrorMask());
            this.context.Cuios.ClearAllErrors();
        }

        private static int Fallback(IQualifiedDouble[] buffer) { return 0; }

        private static int Fallback(IQualifiedDouble[][] buffer, bool flushing) { return 0; }

        private Models.TelbeTo.Primitives.ISetupContext context;
        private Mutex triggerMutex;
        private Mutex abortMutex;
        private volatile bool aborting;
        private volatile bool errorAsserted;
        private DataSinkingMethod dataSinker;
        private BulkyDataSinkingMethod bulkyDataSinker;
    }
}
