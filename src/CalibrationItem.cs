/*
 * Calibrates one module slot through the controller of the slot's frame and turns the outcome into
 * a Pass, Fail or None result. CreateFullSet builds one item for each slot that owns resources.
 * Calibrate sends the calibration query, polls for the reply with short reads and one-second
 * sleeps, and, unless aborted, grades the item by whether any error notes came back. Every result
 * change masks the slot on Fail, unmasks it on Pass and raises Updated. Abort only sets a flag
 * that the polling loop checks.
 */
using System;
using System.Collections;
using System.Threading;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions
{
    public class CalibrationItem : Setup, Spa.Functions.ServiceInterface.ICalibrationItem, Spa.Functions.ICalibrationItem
    {
        public static readonly IDescriptor None = CalibrationStatus.None;
        public static readonly IDescriptor Pass = CalibrationStatus.Pass;
        public static readonly IDescriptor Fail = CalibrationStatus.Fail;

        public static CalibrationItem[] CreateFullSet(Models.TelbeTo.Primitives.ISetupContext context)
        {
            Throw.ForNull(context);
            ArrayList items = new ArrayList();
            // Slots with no resources in the map get no item, so the returned array can be shorter
            // than the slot enumeration, or empty.
            foreach (ModuleSlot slot in ModuleSlot.Enumerate())
            {
                IResourceDescriptorSet descriptors = GetResourceDescriptorsFromSlot(context, slot);
                if (descriptors.Count == 1)
                {
                    items.Add(new CalibrationItem(context, descriptors[0]));
                }
                else if (descriptors.Count > 1)
                {
                    // Example: a slot holding descriptors A and B yields one item whose target
                    // reads "A,B".
                    items.Add(new CalibrationItem(context, (Slot)slot, Concatenate(descriptors))); 
                }
            }
            return (CalibrationItem[])items.ToArray(typeof(CalibrationItem));
        }

        /// <summary>
        /// The slot comes from the target's entry in MasklessMap.
        /// </summary>
        public CalibrationItem(Models.TelbeTo.Primitives.ISetupContext context, IResourceDescriptor target)
            : this(context, (Slot)context.Configuration.MasklessMap[Verify.NotNull(target)].Slot, Verify.NotNull(target))
        {
        }

        private CalibrationItem(Models.TelbeTo.Primitives.ISetupContext context, Slot slot, IDescriptor target)
            : base(context)
        {
            this.enabled = true;
            this.target = target;
            this.slot = slot;
            this.result = None;
            this.notes = string.Empty;
            // Starting with an empty handler lets UpdateResult invoke updated without a null check
            // when nobody subscribes.
            this.updated = new EventHandler(Fallback);
            this.calibrating = false;
            this.aborting = false;
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        /// <summary>
        /// Extended calibration is never offered here, and the Extended setter discards its value.
        /// </summary>
        public bool Extendable
        {
            get { return false; }
        }

        public bool Extended
        {
            get { return false; }
            set { }
        }

        public IDescriptor Target
        {
            get { return this.target; }
        }

        public IDescriptor Result
        {
            get { return this.result; }
        }

        private int frameID
        {
            // Slot numbers carry the frame in the hundreds. Slot 203 gives frame 2, and
            // queryErrorNotes takes channel 3 from the remainder.
            get { return this.slot.Number / 100; }
        }

        public string Notes
        {
            get { return notes; }
        }

        public event EventHandler Updated
        {
            add { updated += value; }
            remove { updated -= value; }
        }

        public override void SetUp()
        {
            this.Calibrate();
        }


        /// <summary>
        /// Runs synchronously on the caller's thread, and a disabled item returns without touching
        /// its result. The flags are cleared in finally, so an Abort after the run has no effect.
        /// </summary>
        public void Calibrate()
        {
            if (!enabled) return;
            try
            {
                this.calibrating = true;
                this.aborting = false;
                this.InvokeCalibration();
            }
            finally
            {
                this.aborting = false;
                this.calibrating = false;
            }
        }

        /// <summary>
        /// Works only while Calibrate is running; the flag is cleared when that run ends.
        /// </summary>
        public void Abort()
        {
            if (!calibrating) return;
            this.aborting = true;
        }

        public void Clear()
        {
            this.UpdateResult(None);
        }

        /// <summary>
        /// Example: code 5 and message "m" give "(5) m; ", so several notes join into one string.
        /// </summary>
        private string composeErrorNote(int code, string message)
        {
            return "(" + code + ") " + message + "; ";
        }

        /// <summary>
        /// Reads the frame's error queue until it reports code 0 and keeps only the entries whose
        /// message contains "; Channel" plus this slot's channel.
        /// </summary>
        private string queryErrorNotes(Slot slot, int timeout)
        {
            string notes = string.Empty;
            int frameID = slot.Number / 100, chanID = slot.Number % 100;
            string chanStr = "; Channel" + chanID;
            while (true)
            {
                this.Context.Cuios[frameID].Write(new SystErrQ());
                SystErrQR response = SystErrQR.Parse(this.Context.Cuios[frameID].ReadCsvAsStringArray(timeout));
                if (response.Code == 0) break; // no error
                if (response.Message.Contains(chanStr))
                {
                    notes += this.composeErrorNote(response.Code, response.Message);
                }
            }
            return notes;
        }

        private void InvokeCalibration()
        {
            this.Context.Cuios[frameID].ClearBuffer(); // not necessary, just keep the buffer clean
            this.Context.Cuios[frameID].Write(new CalQ());
            // None neither masks nor unmasks, so this only resets the result and notifies
            // subscribers.
            this.UpdateResult(None);
            while (true)
            {
                // The abort flag is checked before every read, so an abort takes effect within one
                // poll, about a second plus the read timeout.
                if (this.aborting)
                {
                    this.AbortCalibration();
                    break;
                }
                try
                {
                    CalQR result = CalQR.Parse(this.Context.Cuios[frameID].ReadAsString(timeout));
                    this.notes = base.QueryErrorNotes(this.slot, timeout); // must be done *before* configuration mask/unmask
                    // Any note at all gives Fail, which masks the slot.
                    this.UpdateResult((string.IsNullOrEmpty(notes)) ? Pass : Fail);
                }
                catch (Bus.ServiceInterface.TimeoutException)
                {
                    // A timeout only means the module has not answered yet. The loop retries with
                    // no limit, so only Abort or another exception ends a run that gets no answer.
                    Thread.Sleep(pollingSpan);
                    continue;
                }
                break;
            }
        }

        private void AbortCalibration()
        {
            // At most abortPollingCount tries, so a module that no longer answers cannot keep the
            // run going for ever; the item then stays None.
            for (int polling = 0; polling < abortPollingCount; polling++)
            {
                try
                {
                    this.Context.Cuios[frameID].Write(new SystErrQ());
                    SystErrQR results = SystErrQR.Parse(this.Context.Cuios[frameID].ReadCsvAsStringArray(timeout));
                    this.UpdateResult((results.Code == 0) ? None : Fail); //either good (error 0) or qualified bad
                }
                catch (Bus.ServiceInterface.TimeoutException)
                {
                    // Each failed try costs up to the 50 ms read plus a 1000 ms sleep, so three
                    // tries take a little over three seconds.
                    Thread.Sleep(pollingSpan);
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// The new value is assigned first and then compared, and None leaves the mask as it was.
        /// Handlers run synchronously on the thread that changed the result.
        /// </summary>
        private void UpdateResult(IDescriptor value)
        {
            //mask/unmask resources
            if ((this.result = value).Equals(Fail))
            {
                this.Context.Configuration.Mask(this.slot);
            }
            else if (this.result.Equals(Pass))
            {
                this.Context.Configuration.Unmask(this.slot);
            }

            // notify of changes
            this.updated(this, EventArgs.Empty);
        }

        private const int timeout = 50; // ms
        private const int pollingSpan = 1000; // ms
        private const int abortPollingCount = 3;

        private volatile bool enabled;
        private IDescriptor target;
        private Slot slot;
        private IDescriptor result;
        private string notes;
        private EventHandler updated;
        private volatile bool calibrating;
        private volatile bool aborting;

        private static IResourceDescriptorSet GetResourceDescriptorsFromSlot(Models.TelbeTo.Primitives.ISetupContext context, ModuleSlot slot)
        {
            Generic.Primitives.ServiceInterface.ResourceDescriptorSet set = new Generic.Primitives.ServiceInterface.ResourceDescriptorSet();
            // Every resource in the map is scanned and compared by slot, so CreateFullSet makes
            // one full scan for each slot.
            Generic.Primitives.ServiceInterface.ResourceDescriptorSet all = context.Configuration.MasklessMap.GetResourceDescriptors();
            for (int i = 0; i < all.Count; i++)
            {
                if (context.Configuration.MasklessMap[all[i]].Slot.Equals(slot)) set.Add(all[i]);
            }
            return set;
        }

        private static IDescriptor Concatenate(IResourceDescriptorSet set)
        {
            ArrayList list = new ArrayList();
            for(int i = 0; i < set.Count; i++) list.Add(set[i].ToString());
            return new Descriptor(string.Join(",", (string[])list.ToArray(typeof(string))));
        }

        private static void Fallback(object sender, EventArgs args) { }
    }
}
