/*
 * Runs a self-test over each module slot that holds at least one resource. It builds one
 * UnitDiagnosisItem per slot and tests the items in enumeration order on one background thread.
 * Diagnose starts a run without blocking and Abort passes a stop request to the items.
 * QueryLastResults clears the instrument buffer when no run is alive. Callers wait on two
 * auto-reset events: StateChanged fires when a run starts or ends, and ResultUpdated fires when
 * results are cleared or an item reports. An exception from the run is kept until
 * ThrowRuntimeException rethrows it.
 */
namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions

{
	using System;
    using System.Collections;
	using System.Threading;
	using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
    using Agilent.B1500.DataModels;
	using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
	using Agilent.B1500.Instrumentation.Models.Spa.Intrinsics;
    using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
    using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;
	using Agilent.B1500.Instrumentation.Models.TelbeTo.Functions.ServiceInterface;

	public class UnitDiagnosis : Setup, IUnitDiagnosis, IDisposable
	{
		public UnitDiagnosis(ISetupContext context) : base(context)
		{
			items = new ArrayList();

			// A slot with one resource uses that resource as its target. A slot with several
			// resources gets one item whose target lists them all, e.g. descriptors printing as X1
			// and X2 give "X1,X2".
			foreach (Intrinsics.ModuleSlot slot in Intrinsics.ModuleSlot.Enumerate())
			{
				IResourceDescriptorSet AllResources = GetResourceDescriptorsFromSlot(context, slot);
				if (AllResources.Count == 0) continue;

				UnitDiagnosisItem diagnosisItem;
				if (AllResources.Count == 1)
				{
					diagnosisItem = new UnitDiagnosisItem(context, AllResources[0]);
				}
				else
				{
					diagnosisItem = new UnitDiagnosisItem(context, AllResources[0], Concatenate(AllResources));
				}
				items.Add(diagnosisItem);
			}
			
			stateChanged = new AutoResetEvent(false);
			resultUpdated = new AutoResetEvent(false);
			
			diagnosisMutex = new Mutex();
			// A never-started placeholder thread keeps diagnosis non-null, with IsAlive false,
			// until the first Diagnose call replaces it.
			diagnosis = new Thread(Fallback);
			diagnosing = false;

			abortionMutex = new Mutex();
			aborting = false;

			portControl = new PortControl(context);
			exception = null;
		}

		public int Count
		{
			get { return items.Count; }
		}

		public IUnitDiagnosisItem this[int index]
		{
			get { return (IUnitDiagnosisItem)items[index]; }
		}

		public bool Diagnosing
		{
			get { return diagnosing; }
		}

		public AutoResetEvent StateChanged
		{
			get { return stateChanged; }
		}

		public AutoResetEvent ResultUpdated
		{
			get	{ return resultUpdated; }
		}

		/// <summary>
		/// A running worker is aborted and joined before the handles close. ThreadStateException
		/// from a thread ending in between is ignored, and ObjectDisposedException from an already
		/// closed mutex skips straight to closing.
		/// </summary>
		public void Dispose()
		{
			try
			{
				diagnosisMutex.WaitOne();
				try
				{
					if (diagnosis.IsAlive)
					{
						diagnosis.Abort();
						diagnosis.Join();
					}
				}
                #region catch-block(s)
                catch (ThreadStateException) { }
                #endregion
                finally
				{
					diagnosisMutex.ReleaseMutex();
				}
			}
            #region catch-block(s)
            catch (ObjectDisposedException) { }
            #endregion
            diagnosisMutex.Close();
			abortionMutex.Close();

			resultUpdated.Close();
			stateChanged.Close();
		}

		public override void SetUp()
		{
			this.Diagnose();
		}

		/// <summary>
		/// Tries the mutex without waiting. It returns false if another thread holds the mutex or a
		/// run is alive; otherwise it resets the abort flag and stored exception before starting a
		/// fresh worker.
		/// </summary>
		public bool Diagnose()
		{
			if (diagnosisMutex.WaitOne(TimeSpan.Zero, false))
			{
				try
				{
					if (diagnosis.IsAlive)
					{
						return false;
					}

					aborting = false;
					exception = null;
					diagnosis = new Thread(InvokeItemizedDiagnosis);
					diagnosis.Start();
					return true;
				}
				finally
				{
					diagnosisMutex.ReleaseMutex();
				}
			}
			return false;
		}

		/// <summary>
		/// Only the first call during a run has effect, because aborting stays true until the next
		/// Diagnose. The worker loop sees the flag before its next item.
		/// </summary>
		public void Abort()
		{
			if (abortionMutex.WaitOne(TimeSpan.Zero, false))
			{
				try
				{
					if (aborting || !diagnosis.IsAlive)
					{
						return;
					}

					aborting = true;
					AbortItemizedDiagnosis();
				}
				finally
				{
					abortionMutex.ReleaseMutex();
				}
			}
		}

		/// <summary>
		/// Holding the mutex while the worker is not alive means no run can start while the buffer
		/// is cleared.
		/// </summary>
		public bool QueryLastResults()
		{
            if (diagnosisMutex.WaitOne(TimeSpan.Zero, false))
            {
                try
                {
                    if (diagnosis.IsAlive)
                    {
                        return false;
                    }

                    ExecWithCuioLockContext(0, InvokeItemizedReflection);
                    return true;
                }
                finally
                {
                    diagnosisMutex.ReleaseMutex();
                }
            }
            else 
            {
                return false;
            }
		}

		/// <summary>
		/// The stored exception is cleared in every case, so each failure is reported once; when
		/// none is stored, the online check decides.
		/// </summary>
		public void ThrowRuntimeException()
		{
			try
			{
				if (exception != null)
				{
					throw exception;
				}

				Context.Cuio.AssertOnline();
			}
			finally
			{
				exception = null;
			}
		}

		/// <summary>
		/// An abort stops the run before the next item, and disabled items are skipped. Idle runs
		/// even if an item throws. The exception is kept for ThrowRuntimeException, and
		/// StateChanged then fires with diagnosing false.
		/// </summary>
		private void InvokeItemizedDiagnosis()
		{
			AssertDiagnosing(true);

			try
			{
				ClearResults();
				try
				{
					for (int i = 0; ((i < items.Count) && !aborting); i++)
					{
						UnitDiagnosisItem item = (UnitDiagnosisItem)items[i];
						if (item.Enabled)
						{
							item.Diagnose();
						}
					}
				}
				finally
				{
					portControl.Idle();
				}
			}
			#region catch-block(s)
			catch (Exception e)
			{
				exception = e;
			}
			#endregion
			finally
			{
				AssertDiagnosing(false);
			}
		}

		private void AbortItemizedDiagnosis()
		{
			foreach (UnitDiagnosisItem item in items)
			{
				item.Abort();
			}
		}

		/// <summary>
		/// The handlers are reattached, and ResultUpdated is signalled, even when ClearBuffer
		/// throws.
		/// </summary>
		private void InvokeItemizedReflection()
		{
			foreach (UnitDiagnosisItem item in items)
			{
				item.Updated -= new EventHandler(AssertResultUpdate);
			}

			try
			{
				Context.Cuio.ClearBuffer();
			}
			finally 
			{
				foreach (UnitDiagnosisItem item in items)
				{
					item.Updated += new EventHandler(AssertResultUpdate);
				}
				resultUpdated.Set();
			}
		}

		private void AssertDiagnosing(bool diagnosing)
		{
			this.diagnosing = diagnosing;
			stateChanged.Set();
		}

		private void AssertResultUpdate(object sender, EventArgs args)
		{
			resultUpdated.Set();
		}

		/// <summary>
		/// Detaching first stops each item's Clear, which raises Updated, from signalling once per
		/// item; one Set follows the loop instead. Removing before adding also keeps one
		/// subscription per item across runs.
		/// </summary>
		private void ClearResults()
		{
			foreach (UnitDiagnosisItem item in items)
			{
				item.Updated -= new EventHandler(AssertResultUpdate);
				item.Clear();
				item.Updated += new EventHandler(AssertResultUpdate);
			}

			resultUpdated.Set();
		}

		/// <summary>
		/// Keeps, in map order, the maskless-map descriptors whose slot equals the given one. An
		/// empty result makes the constructor skip that slot.
		/// </summary>
		private static IResourceDescriptorSet GetResourceDescriptorsFromSlot(ISetupContext context, Intrinsics.ModuleSlot slot)
		{
			ResourceDescriptorSet set = new ResourceDescriptorSet();
			ResourceDescriptorSet descriptors = context.Configuration.MasklessMap.GetResourceDescriptors();
			for (int i = 0; i < descriptors.Count; ++i)
			{
				if (context.Configuration.MasklessMap[descriptors[i]].Slot.Equals(slot))
				{
					set.Add(descriptors[i]);
				}
			}
			return set;
		}

		private static IDescriptor Concatenate(IResourceDescriptorSet set)
		{
			ArrayList array = new ArrayList();
			for (int i = 0; i < set.Count; ++i)
			{
				array.Add(set[i].ToString());
			}
			return new Descriptor(String.Join(",", (string[])array.ToArray(typeof(string))));
		}

		private static void Fallback()
		{
		}

		private const int timeout = 50;
		private const int pollingSpan = 1000;

		private ArrayList items; 
		private AutoResetEvent stateChanged;
		private Mutex diagnosisMutex;
		private Thread diagnosis;
		private volatile bool diagnosing;
		private Mutex abortionMutex;
		private volatile bool aborting;
		private PortControl portControl;
		private AutoResetEvent resultUpdated;
		private Exception exception;
	}
}
