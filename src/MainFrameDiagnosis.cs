using System;
using System.Threading;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.DataModels;
using Agilent.B1500.Library;
using Agilent.B1500.Instrumentation;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions
{
	/// <summary>Represents a set of main frame diagnosis items.</summary>
	public class MainFrameDiagnosis : AutoMarshalByRefObject, IMainFrameDiagnosis
	{

		private IControlUnitIOCollection cuios;

		private MainFrameDiagnosisTriggerIO triggerIO;

		private IMainFrameDiagnosisItem[] items;

		private AutoResetEvent resultUpdated;


		/// <summary>Initializes a new instance of this class with specified parameter.</summary>
		/// <param name="cuios">The collection of control unit I/O channels.</param>
		public MainFrameDiagnosis (IControlUnitIOCollection cuios)
		{
			Throw.ForNull(this.cuios = cuios);
			this.items = new IMainFrameDiagnosisItem[] {
                this.triggerIO = new MainFrameDiagnosisTriggerIO(cuios),
			};
			// The cast requires every item to derive from MainFrameDiagnosisItem; any other
			// implementation would throw here.
			foreach (MainFrameDiagnosisItem item in items) {
				item.Updated += new EventHandler(AssertResultUpdate);
			}
			this.resultUpdated = new AutoResetEvent(false);
		}


		/// <summary>Gets the Trigger I/O function test.</summary>
		public IMainFrameDiagnosisTriggerIO TriggerIO {
			get { return triggerIO; }
		}

		/// <summary>Gets the count of contained items.</summary>
		public int Count {
			get { return items.Length; }
		}

		/// <summary>Gets the <see cref="IMainFrameDiagnosisItem"/> that has specified index.</summary>
		public IMainFrameDiagnosisItem this [int index] {
			get { return items [index]; }
		}

		/// <summary>Gets the <see cref="AutoResetEvent"/> that signals when one of the results has been changed.</summary>
		public AutoResetEvent ResultUpdated {
			get { return resultUpdated; }
		}


		/// <summary>Disposes this object.</summary>
		public void Dispose ()
		{
			foreach (MainFrameDiagnosisItem item in items) {
				// Removal with a new delegate works because delegates on the same target and
				// method compare equal.
				item.Updated -= new EventHandler(AssertResultUpdate);
			}
			resultUpdated.Close();
			// The trigger test's mutex is closed after the event. The item array holds only this
			// one item.
			triggerIO.Dispose();
		}


		/// <summary>Clears all the result of the containing items.</summary>
		public void ClearResults ()
		{
			// Handlers are detached during the clear and reattached afterwards, so clearing never
			// fires per-item notifications; the single Set below replaces them.
			foreach (MainFrameDiagnosisItem item in items) {
				item.Updated -= new EventHandler(AssertResultUpdate);
			}
			foreach (MainFrameDiagnosisItem item in items) {
				item.Clear();
			}
			foreach (MainFrameDiagnosisItem item in items) {
				item.Updated += new EventHandler(AssertResultUpdate);
			}
			// Set after clearing so a waiter sees the cleared state once, even though Clear itself
			// raises no Updated event.
			resultUpdated.Set();
		}

		/// <summary>Throws runtime exception based on spec.</summary>
		public void ThrowRuntimeException ()
		{
			// Only the first unit is checked; an empty collection throws here.
			cuios [0].AssertOnline();
		}


		// Raise the flag to notify some updated.
		private void AssertResultUpdate (object sender, EventArgs args)
		{
			resultUpdated.Set();
		}

		/// <summary>Gets the ROM revision of the specified slot</summary>
		/// <param name="index">Target slot number.</param>
		public string GetRomRevision (int index)
		{
			// Any failure in the query, including a parse error or an I/O error, returns this
			// empty string instead of throwing.
			string rev = string.Empty;
			try {
				// The slot number is 1-based; slot 1 maps to cuios[0]. An out-of-range slot is
				// caught below and yields an empty string.
				IControlUnitIO cuio = cuios[index - 1];
				// Stale input is discarded first so the parsed reply belongs to this
				// identification query.
				cuio.ClearBuffer();
				cuio.Write(new IdnQ());
				IdnQR response = IdnQR.Parse(cuio.ReadCsvAsStringArray());
				rev = response.Revision;
			} catch {
			}
			return rev;
		}

	}


	/// <summary>Provides abstract base class to implement diagnosis items.</summary>
	public abstract class MainFrameDiagnosisItem : AutoMarshalByRefObject, IMainFrameDiagnosisItem
	{

		/// <summary>Indicates that no diagnosis has been performed yet.</summary>
		public static readonly IDescriptor None = new Descriptor("----", "Not diagnosed yet.");

		/// <summary>Indicates that a diagnosis is completed without any error.</summary>
		public static readonly IDescriptor Pass = new Descriptor("PASS", "Diagnosis passed.");

		/// <summary>Indicates that a diagnosis is completed with errors.</summary>
		public static readonly IDescriptor Fail = new Descriptor("FAIL", "Diagnosis failed.");

		protected volatile bool enabled;
		IDescriptor result;
		EventHandler updated;


		/// <summary>Gets the target.</summary>
		protected abstract IDescriptor GetTarget ();


		/// <summary>Initializes a new instance of this class with default value.</summary>
		public MainFrameDiagnosisItem ()
		{
			enabled = true;
			result = MainFrameDiagnosisItem.None;
			// A no-op handler keeps updated from ever being null, so UpdateResult can invoke it
			// without a check.
			updated = new EventHandler(Fallback);
		}


		/// <summary>Gets or sets the value indicating whether this diagnosis item is enabled.</summary>
		public bool Enabled {
			get { return enabled; }
			set { enabled = value; }
		}

		/// <summary>Gets the target of this diagnosis item.</summary>
		public IDescriptor Target {
			get { return GetTarget(); }
		}

		/// <summary>Gets the result of diagnosis.</summary>
		public IDescriptor Result {
			get { return result; }
		}

		/// <summary>Occurs when a diagnosis is completed.</summary>
		public event EventHandler Updated {
			add { updated += value; }
			remove { updated -= value; }
		}


		/// <summary>Clears the result of this diagnosis item.</summary>
		public void Clear ()
		{
			// This raises no Updated event; the caller signals if needed.
			result = MainFrameDiagnosisItem.None;
		}

		/// <summary>Updates the result with specified one.</summary>
		/// <param name="result">The result.</param>
		protected void UpdateResult (IDescriptor result)
		{
			this.result = result;
			updated(this, EventArgs.Empty);
		}


		// Fallback the updated event.
		private static void Fallback (object sender, EventArgs args)
		{
		}

	}


	/// <summary>Represents a Trigger I/O test</summary>
	public class MainFrameDiagnosisTriggerIO : MainFrameDiagnosisItem, IMainFrameDiagnosisTriggerIO
	{

		private static readonly Descriptor target = new Descriptor("Trigger I/O", "Trigger I/O function test.");

		/// <summary>
		/// Settling time in milliseconds after each digital output write.
		/// </summary>
		const int DIO_ASSERT_WAIT_TIME = 100;

		IControlUnitIOCollection cuios;
		Mutex mutex;


		/// <summary>Initializes a new instance of this class with specified parameter.</summary>
		public MainFrameDiagnosisTriggerIO (IControlUnitIOCollection cuios)
		{
			Throw.ForNull(cuios);
			this.cuios = cuios;
			this.mutex = new Mutex();
		}


		/// <summary>Disposes this object.</summary>
		public void Dispose ()
		{
			mutex.Close();
		}


		/// <summary>Invokes diagnosis.</summary>
		public void Diagnose ()
		{
			// The mutex serializes runs so two threads never drive the shared lines at the same
			// time.
			if (mutex.WaitOne()) {
				try {
					// A disabled item returns without touching its result or raising Updated.
					if (!enabled) {
						return;
					}
					// Publishing None first tells waiters that a run is in progress before the
					// outcome arrives.
					UpdateResult(MainFrameDiagnosisItem.None);
					InvokeDiagnosis();
				} finally {
					mutex.ReleaseMutex();
				}
			}
		}


		// Gets the target.
		protected override IDescriptor GetTarget ()
		{
			return target;
		}

		// Sets the Trigger I/O terminal as digital I/O.
		private void setDigitalIO (IControlUnitIO cuio, int terminal)
		{
			SourDigExtFuncDio request = new SourDigExtFuncDio(terminal);
			cuio.Write(request);
		}

		// Sets the Trigger I/O terminal as digital input.
		private void setDigitalInput (IControlUnitIO cuio, int terminal)
		{
			SourDigExtFuncDinp request = new SourDigExtFuncDinp(terminal);
			cuio.Write(request);
		}

		// Sets the Trigger I/O terminal as trigger input.
		private void setTriggerInput (IControlUnitIO cuio, int terminal)
		{
			SourDigExtFuncTinp request = new SourDigExtFuncTinp(terminal);
			cuio.Write(request);
		}

		// Asserts the Trigger I/O terminal.
		private void assertDigitalOutput (IControlUnitIO cuio, int terminal)
		{
			SourDigData request = new SourDigData();
			// Only the given terminal's bit is driven; terminal 1 gives 1, terminal 10 gives 512.
			// All other terminals are written as 0.
			request.Data = 1 << (terminal - 1);
			cuio.Write(request);
			// The wait gives the line time to settle before other units read it.
			Thread.Sleep(DIO_ASSERT_WAIT_TIME);
		}

		// Resets the Trigger I/O terminal.
		private void resetDigitalOutput (IControlUnitIO cuio)
		{
			SourDigData request = new SourDigData();
			request.Data = 0;
			cuio.Write(request);
			Thread.Sleep(DIO_ASSERT_WAIT_TIME);
		}

		// Gets the state of Trigger I/O terminal as digital input.
		private uint readDigitalInput (IControlUnitIO cuio, int terminal)
		{
			uint data = 0;
			SourDigDataQ query = new SourDigDataQ();
			SourDigDataQR response = SourDigDataQR.Parse(cuio.QueryAsString(query, 10000));
			// Terminal numbers are 1-based bit positions; terminal 3 reads bit 2, e.g. Data 0b0100
			// gives 1.
			data = (response.Data >> terminal - 1) & 1;
			return data;
		}


		// Performs a test of connection on Arm Line.
		private void armLineTest ()
		{
			// The first unit drives terminal 1 while every unit, including itself, reads terminal
			// 2, so the arm line must carry terminal 1 onto terminal 2 on each unit.
			setDigitalIO(cuios[0], 1);
			foreach (IControlUnitIO cuio in cuios) {
				setDigitalInput(cuio, 2);
			}
			try {
				assertDigitalOutput(cuios[0], 1);
				uint value;
				try {
					foreach (IControlUnitIO cuio in cuios) {
						value = readDigitalInput(cuio, 2);
						if (value != 1) {
							throw new TriggerAdapterDiagFailedException(1, "Arm Line Connection (Activate)");
						}
					}
				} finally {
					resetDigitalOutput(cuios[0]);
				}
				foreach (IControlUnitIO cuio in cuios) {
					value = readDigitalInput(cuio, 2);
					if (value != 0) {
						throw new TriggerAdapterDiagFailedException(1, "Arm Line Connection (Deactivate)");
					}
				}
			} finally {
				// The terminals are returned to trigger input afterwards, also when a check
				// fails.
				setTriggerInput(cuios[0], 1);
				foreach (IControlUnitIO cuio in cuios) {
					setTriggerInput(cuio, 2);
				}
			}
		}

		// Performs a test of connection on Trigger Line.
		private void triggerLineTest ()
		{
			const int begin = 3;
			const int end = 10;

			int siteLength = cuios.Count;

			// Each trigger terminal from 3 to 10 is driven by each unit in turn, while all the
			// other units must see it go high and then low. A failure reports the terminal number
			// as the adapter number.
			for (int terminal = begin; terminal <= end; terminal++) {
				int adapterNumber = terminal;
				for (int index = 0; index < siteLength; index++) {
					setDigitalIO(cuios[index], terminal);
					for (int block = 0; block < cuios.Count; block++) {
						if (block != index) {
							setDigitalInput(cuios[block], terminal);
						}
					}
					try {
						assertDigitalOutput(cuios[index], terminal);
						try {
							for (int block = 0; block < cuios.Count; block++) {
								if (block != index) {
									uint value = readDigitalInput(cuios[block], terminal);
									if (value != 1) {
										throw new TriggerAdapterDiagFailedException(adapterNumber, "Trigger Line Connection (Activate)");
									}
								}
							}
						} finally {
							resetDigitalOutput(cuios[index]);
						}
						for (int block = 0; block < cuios.Count; block++) {
							if (block != index) {
								uint value = readDigitalInput(cuios[block], terminal);
								if (value != 0) {
									throw new TriggerAdapterDiagFailedException(adapterNumber, "Trigger Line Connection (Deactivate)");
								}
							}
						}
					} finally {
						// Every unit's terminal goes back to trigger input, also when a check fails.
						foreach (IControlUnitIO cuio in cuios) {
							setTriggerInput(cuio, terminal);
						}
					}
				}
			}
		}


		private void InvokeDiagnosis ()
		{
			// The result starts as Fail so that any exception from the tests is still published as
			// Fail by the finally block, while the exception itself propagates.
			IDescriptor result = MainFrameDiagnosisItem.Fail;
			try {
				// With a single unit there are no links to check, so the result is Pass without
				// any I/O.
				if (cuios.Count > 1) {
					armLineTest();
					triggerLineTest();
				}
				result = MainFrameDiagnosisItem.Pass;
			} finally {
				UpdateResult(result);
			}
		}

	}
}
