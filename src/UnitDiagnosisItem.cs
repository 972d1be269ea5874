/*
 * Tests one module slot by writing a test query to the slot's frame, polling for the reply and
 * then reading the slot's error notes. UnitDiagnosis calls Diagnose, which runs SetUp under the
 * frame's lock context. Abort, or an ErrorOccurred event from the frame, sets a flag that the
 * polling loop checks. A Fail result masks the slot in the configuration, a Pass unmasks it, and
 * each result change raises Updated.
 */
namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions

{
	using System;
	using System.Threading;
	using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
    using Agilent.B1500.DataModels;
	using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
	using Agilent.B1500.Instrumentation.Models.Spa.Intrinsics;
	using Agilent.B1500.Instrumentation.Models.Spa.Intrinsics.ServiceInterface;
    using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
	using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;
    using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;
	using Agilent.B1500.Instrumentation.Models.TelbeTo.Functions.ServiceInterface;
	using TimeoutException = Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException;

	public class UnitDiagnosisItem : Setup, IUnitDiagnosisItem
	{
		/// <summary>
		/// Slot, model and revision come from the maskless-map entry of the descriptor, which also
		/// serves as the target. Each argument goes through Verify.NotNull before use.
		/// </summary>
		public UnitDiagnosisItem(ISetupContext context, IResourceDescriptor resDscr) : 
            this(Verify.NotNull(context),
			 (Slot)Verify.NotNull(context).Configuration.MasklessMap[Verify.NotNull(resDscr)].Slot,
			 (IDescriptor)Verify.NotNull(resDscr),
			 Verify.NotNull(context).Configuration.MasklessMap[Verify.NotNull(resDscr)].Model,
			 Verify.NotNull(context).Configuration.MasklessMap[Verify.NotNull(resDscr)].Revision)
		{

		}

        /// <summary>
        /// Same lookup, with the target supplied separately, as UnitDiagnosis does for the
        /// comma-joined list of a slot's resources.
        /// </summary>
        public UnitDiagnosisItem(ISetupContext context, IResourceDescriptor resDscr, IDescriptor targets)
            : this(Verify.NotNull(context),
             (Slot)Verify.NotNull(context).Configuration.MasklessMap[Verify.NotNull(resDscr)].Slot,
             Verify.NotNull(targets),
             Verify.NotNull(context).Configuration.MasklessMap[Verify.NotNull(resDscr)].Model,
             Verify.NotNull(context).Configuration.MasklessMap[Verify.NotNull(resDscr)].Revision)
        {

        }

		private UnitDiagnosisItem(ISetupContext context, Slot slot, IDescriptor target, string model, string revision) : base(context)
		{
			enabled = true;
			this.target = target;
			this.slot = slot;
			result = None;
			// A no-op handler keeps updated non-null, so UpdateResult can raise it with no
			// subscribers.
			updated = Fallback;
			this.model = model;
			this.revision = revision;
			notes = string.Empty;
		}

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		public bool TargetUnavailable
		{
			get { return false; }
		}

		public IDescriptor Target
		{
			get { return target; }
		}

		public IDescriptor Result
		{
			get { return result; }
		}

		/// <summary>
		/// The frame index is the slot number divided by 100 with integer division, e.g. slot
		/// number 203 gives frame 2 and any number below 100 gives frame 0. It selects both the
		/// Cuio and the lock context.
		/// </summary>
		private int frameID
		{
			get { return slot.Number / 100; }
		}

		public Slot Slot
		{
			get { return slot; }
		}

		ISlot IUnitDiagnosisItem.Slot
		{
			get { return Slot; }
		}

		public string Model
		{
			get { return model; }
		}

		public string Revision
		{
			get { return revision; }
		}

		public string Notes
		{
			get { return notes; }
		}

		public event EventHandler Updated
		{
			add		{ updated += value; }
			remove	{ updated -= value; }
		}

		public void Diagnose()
		{
			ExecWithCuioLockContext(frameID, this.SetUp);
		}
		
		/// <summary>
		/// While the test runs, an error from the frame's Cuio sets aborting. The finally block
		/// clears both flags and detaches that handler even if the test throws.
		/// </summary>
		public override void SetUp()
		{
			if (!enabled) return;

			Context.Cuios[frameID].ErrorOccurred += new EventHandler(AssertAborting);
			try
			{
				diagnosing = true;
				aborting = false;
				InvokeDiagnosis();
			}
			finally
			{
				aborting = false;
				diagnosing = false;
				Context.Cuios[frameID].ErrorOccurred -= new EventHandler(AssertAborting);
			}
		}

		/// <summary>
		/// Takes effect only while SetUp runs, and SetUp itself resets the flag at start and end.
		/// </summary>
		public void Abort()
		{
			if (!diagnosing) return;
			aborting = true;
		}

		public void Clear()
		{
			UpdateResult(None);
		}

		public void Recover()
		{
		}

		/// <summary>
		/// The result goes to None once the query is sent. Each timed-out read is followed by a
		/// 1000 ms sleep, so without a reply or an abort the loop keeps polling. Null or empty
		/// error notes mean Pass, and other exceptions leave the loop for the caller.
		/// </summary>
		private void InvokeDiagnosis()
		{
			Context.Cuios[frameID].ClearBuffer();
			Context.Cuios[frameID].Write(new TstQ());
			UpdateResult(None);

			while(true)
			{
				if (aborting)
				{
					AbortDiagnosis();
					break;
				}

				try
				{
					TstQR.Parse(Context.Cuios[frameID].ReadAsString(timeout));
					notes = QueryErrorNotes(slot, timeout);
					UpdateResult(string.IsNullOrEmpty(notes) ? Pass : Fail);
					break;
				}
				#region catch-block(s)
				catch (TimeoutException)
				{
					Thread.Sleep(pollingSpan);
				}
				#endregion
			}
		}
		
		/// <summary>
		/// Gives the module one more read. If it times out, only the error query is retried.
		/// </summary>
		private void AbortDiagnosis()
		{
			try
			{
				TstQR.Parse(Context.Cuios[frameID].ReadAsString(timeout));
				notes = QueryErrorNotes(slot, timeout);
				UpdateResult(string.IsNullOrEmpty(notes) ? Pass : Fail);
			}
			#region catch-block(s)
			catch (TimeoutException)
			{
				// The error query is tried at most abortPollingCount times, so a module that no
				// longer answers cannot keep the run and the frame's lock for ever.
				for(int polling = 0; polling < abortPollingCount; polling++)
				{
					// If every try times out, the result stays None.
					try
					{
						notes = QueryErrorNotes(slot, timeout);
						UpdateResult(string.IsNullOrEmpty(notes) ? Pass : Fail);
						break;
					}
					#region catch-block(s)
					catch (TimeoutException)
					{
						Thread.Sleep(pollingSpan);
					}
					#endregion
				}
			}
			#endregion
		}

		private void AssertAborting(object sender, EventArgs args)
		{
			aborting = true;
		}

		private void InvokeRecovery()
		{

		}

		/// <summary>
		/// None leaves the mask unchanged. Updated fires on every call, Clear included.
		/// </summary>
		private void UpdateResult(IDescriptor result)
		{
			if ((this.result = result).Equals(Fail))
			{
				Context.Configuration.Mask(slot);
			}
			else if (this.result.Equals(Pass))
			{
				Context.Configuration.Unmask(slot);
			}
			updated(this, EventArgs.Empty);
		}

		private static void Fallback(object sender, EventArgs args)
		{
		}

		private const int timeout = 50;
		private const int pollingSpan = 1000;
		private const int abortPollingCount = 3;

		private volatile bool enabled;
		private IDescriptor target;
		private Slot slot;
		private IDescriptor result;
		private string model;
		private string revision;
		private string notes;
		private EventHandler updated;
		private volatile bool diagnosing;
		private volatile bool aborting;

		/// <summary>
		/// Compared with Equals in UpdateResult; None is the state before a test, after Clear, and
		/// after an abort that got no answer.
		/// </summary>
		public static readonly IDescriptor None = new Descriptor("----", "Not diagnosed yet.");
		public static readonly IDescriptor Pass = new Descriptor("PASS", "Diagnosis passed.");
		public static readonly IDescriptor Fail = new Descriptor("FAIL", "Diagnosis failed.");
	}
}
