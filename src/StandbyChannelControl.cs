/*
 * Switches the configured SMU channels between standby-off and standby-on, using a definition of
 * per-SMU assignments and a state flag. StandbyOn checks that the controller is online, the
 * definition is valid and no calibration is running. It then replaces entries in the shared port
 * map and sends two queued command batches: activate, then idle with a high-voltage port update.
 * StandbyOff replaces the ports again, damps and idles them in reverse order, clears errors and
 * sets SmuOff in a finally block. Each state change runs the StandbyStateChanged handlers and then
 * signals the AutoResetEvent, and CommandIssuing/CommandIssued bracket the command batches.
 */
using System;
using System.Collections;
using System.Threading;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions
{
	public class StandbyChannelControl : Setup, Agilent.B1500.Instrumentation.Models.Spa.Functions.IStandbyChannelControl, Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface.IStandbyChannelControl
	{
		#region Fields
		/// <summary>
		/// Delegate chains behind the three events; the constructors add the no-op Fallback to
		/// each, so the direct invocations in MakePortsStandbyOn and NotifyStateChanged do not hit
		/// a null chain.
		/// </summary>
		private EventHandler stateChangedHandlerList;
		private EventHandler commandIssuingHandlerList;
		private EventHandler commandIssuedHandlerList;
		/// <summary>
		/// Set after every state change; as an AutoResetEvent it releases one waiter per Set, and
		/// several changes before a wait merge into one signal.
		/// </summary>
		private AutoResetEvent stateChanged;
		private StandbyStates state;
		private StandbyChannelDefinition definition;
		private Calibration calibration;
		#endregion
		#region Events
		public event EventHandler StandbyStateChanged
		{
			// Compare-exchange loop: it builds the combined chain from a snapshot and retries if
			// another thread replaced the field in the meantime, so concurrent subscriptions are
			// not lost; the other accessors follow the same pattern.
			add { EventHandler prevHandlers, newHandlers; do { prevHandlers = stateChangedHandlerList; newHandlers = (EventHandler)Delegate.Combine(prevHandlers, value); } while (Interlocked.CompareExchange(ref stateChangedHandlerList, newHandlers, prevHandlers) != prevHandlers); }
			remove { EventHandler prevHandlers, newHandlers; do { prevHandlers = stateChangedHandlerList; newHandlers = (EventHandler)Delegate.Remove(prevHandlers, value); } while (Interlocked.CompareExchange(ref stateChangedHandlerList, newHandlers, prevHandlers) != prevHandlers); }
		}
		public event EventHandler CommandIssuing
		{
			add { EventHandler prevHandlers, newHandlers; do { prevHandlers = commandIssuingHandlerList; newHandlers = (EventHandler)Delegate.Combine(prevHandlers, value); } while (Interlocked.CompareExchange(ref commandIssuingHandlerList, newHandlers, prevHandlers) != prevHandlers); }
			remove { EventHandler prevHandlers, newHandlers; do { prevHandlers = commandIssuingHandlerList; newHandlers = (EventHandler)Delegate.Remove(prevHandlers, value); } while (Interlocked.CompareExchange(ref commandIssuingHandlerList, newHandlers, prevHandlers) != prevHandlers); }
		}
		public event EventHandler CommandIssued
		{
			add { EventHandler prevHandlers, newHandlers; do { prevHandlers = commandIssuedHandlerList; newHandlers = (EventHandler)Delegate.Combine(prevHandlers, value); } while (Interlocked.CompareExchange(ref commandIssuedHandlerList, newHandlers, prevHandlers) != prevHandlers); }
			remove { EventHandler prevHandlers, newHandlers; do { prevHandlers = commandIssuedHandlerList; newHandlers = (EventHandler)Delegate.Remove(prevHandlers, value); } while (Interlocked.CompareExchange(ref commandIssuedHandlerList, newHandlers, prevHandlers) != prevHandlers); }
		}
		#endregion
		/// <summary>
		/// Builds a fresh definition with one assignment per SMU descriptor currently in the
		/// configuration.
		/// </summary>
		public StandbyChannelControl(ISetupContext context) : base(context)
		{
			stateChanged = new AutoResetEvent(false);
			state = StandbyStates.SmuOff;

			definition = CreateDefinition(context);
			calibration = null;
			//	Just in case someone uses it without configuring.
			StandbyStateChanged += new EventHandler(Fallback);
			CommandIssuing += new EventHandler(Fallback);
			CommandIssued += new EventHandler(Fallback);

			// Wires each assignment's lookups to this control's context; without this the
			// assignments cannot resolve their SMUs or standby availability.
			SetQuery(definition);
		}

		public StandbyChannelControl(ISetupContext context, StandbyChannelDefinition definition) : base(context)
		{
			Throw.ForNull(definition);

			stateChanged = new AutoResetEvent(false);
			state = StandbyStates.SmuOff;

			// FixUp edits the caller's definition in place and returns that same instance.
			this.definition = FixUp(definition);
			calibration = null;
			//	Just in case someone uses it without configuring.
			StandbyStateChanged += new EventHandler(Fallback);
			CommandIssuing += new EventHandler(Fallback);
			CommandIssued += new EventHandler(Fallback);

			SetQuery(this.definition);
		}


		#region IStandbyChannelControl implementation
		/// <summary>
		///     Set the calibration object.
		/// </summary>
		/// <param name="calibration">A calibration object.</param>
		public void SetCalibration(Calibration calibration)
		{
			this.calibration = calibration;
		}

		public AutoResetEvent StateChanged
		{
			get { return stateChanged; }
		}

		public StandbyStates State
		{
			get { return state; }
		}

		public bool InOperation
		{
			get
			{
				if (state == StandbyStates.SmuOn)
				{
					return true;
				}

				return false;
			}
		}

		Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface.IStandbyChannelDefinition Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface.IStandbyChannelControl.Definition
		{
			get { return definition; }
		}

		public StandbyChannelDefinition Definition
		{
			get { return definition; }
		}

		/// <summary>
		/// SetQuery runs again after FixUp because the assignments FixUp appends have no query
		/// delegates yet.
		/// </summary>
		public void FixUpDefinition()
		{
			FixUp(definition);
			SetQuery(definition);
		}

		public override void SetUp()
		{
		}

		/// <summary>
		/// Already on returns at once; otherwise the online, Verify and calibration checks all run
		/// before any port is touched.
		/// </summary>
		public void StandbyOn()
		{
			if (state == StandbyStates.SmuOn)
			{
				return;
			}

			((IControlUnitIO)Context.Cuio).AssertOnline();
			definition.Verify();
			AssertNotCalibrating();
			try
			{
				MakePortsStandbyOn();
			}
			catch (SetupException)
			{
				MakePortsStandbyOff();
				throw;
			}
		}

		/// <summary>
		/// No state check, so the full turn-off sequence also runs when the state is already
		/// SmuOff.
		/// </summary>
		public void StandbyOff()
		{
			MakePortsStandbyOff();
		}

		public bool MandatoryStandbyOffRequired(GenericSetupException e)
		{
			return false;
		}
		#endregion
		#region Helper stuffs

		private void MakePortsStandbyOn()
		{
			// Side effect: the port map in the configuration is rewritten, for non-standby units
			// too, even when the collection comes back empty.
			ChannelUnitPortCollection turnOns = SwitchToStandbyOnPorts();

			//	If there's no standby ordained channel,
			//	don't bother.
			if (turnOns.Count == 0)
			{
				// Nothing is sent in this case, and the state stays as it was with no event
				// raised.
				return;
			}

			// Raised before the queues open; CommandIssued is raised in the finally block, so
			// listeners get a matching pair whenever this one fired.
			commandIssuingHandlerList(this, EventArgs.Empty);
			try
			{
				//	Do at once instead of through RequiredSmuConstraints.
				Context.Cuios.OpenAllQueues();
				try
				{
					for (int i = 0; i < turnOns.Count; i++)
					{
						// First batch activates every standby port on its frame's controller and
						// checks for errors before anything is idled.
						turnOns[i].Activate(Context.Cuios[turnOns[i].Channel.FrameIndex]);
					}

					//	All uon source migh have been dampped at this stage, if any.
					Context.Cuios.FlushAllQueues();
					ThrowOnError();
				}
				finally
				{
					Context.Cuios.CloseAllQueues();
				}

				//	Do HVS ON afterwards.
				Context.Cuios.OpenAllQueues();
				try
				{
					for (int i = 0; i < turnOns.Count; i++)
					{
						// Second batch runs only after the first one succeeded: each port is idled
						// and its high-voltage port flag follows the port.
						turnOns[i].Idle(Context.Cuios[turnOns[i].Channel.FrameIndex]);
						//	Note, this lamp control would be temporal.
						UpdateHighVoltagePort(turnOns[i], turnOns[i].IsHighVoltage);
					}

					//	All uoff source migh have been settled at this stage, if any.
					Context.Cuios.FlushAllQueues();
					ThrowOnError();

					//	Ensure settlement.
					WaitForCompletion();
				}
				finally
				{
					Context.Cuios.CloseAllQueues();
				}
			}
			finally
			{
				commandIssuedHandlerList(this, EventArgs.Empty);
			}

			// Reached only when both batches complete without throwing; a failure leaves the state
			// unchanged here.
			UpdateHighVoltageLamp();
			state = StandbyStates.SmuOn;
			NotifyStateChanged();
		}

		private void MakePortsStandbyOff()
		{
			ChannelUnitPortCollection turnOffs = SwtichToStandbyOffPorts();

			//	Currently tentative.
			Context.Cuios.OpenAllQueues();
			try
			{
				// The indexer argument `--i` is evaluated before the second `turnOffs[i]`, so both
				// use the same index; with Count 3 the ports are visited at 2, 1, 0.
				for (int i = turnOffs.Count; i > 0; )
				{
					turnOffs[--i].Damp(Context.Cuios[turnOffs[i].Channel.FrameIndex]);
				}

				//	Don't care an error.
				Context.Cuios.FlushAllQueues();
			}
			finally
			{
				// Runs even when the damp batch throws; idle commands go out after the queues are
				// closed, and every high-voltage port flag is cleared.
				Context.Cuios.CloseAllQueues();

				for (int i = turnOffs.Count; i > 0; )
				{
					turnOffs[--i].Idle(Context.Cuios[turnOffs[i].Channel.FrameIndex]);
					UpdateHighVoltagePort(turnOffs[i], false);
				}

				//	Don't care any error here:
				//	leave device to DCL or channel reset...
				WaitForCompletion();
				Context.Cuios.ClearAllErrors();

				UpdateHighVoltageLamp();
				// Set regardless of errors, which ClearAllErrors has just discarded.
				state = StandbyStates.SmuOff;
				NotifyStateChanged();
			}
		}

		private ChannelUnitPortCollection SwitchToStandbyOnPorts()
		{
			ArrayList standbys = new ArrayList();
			ChannelUnitPortCollection turnOns = new ChannelUnitPortCollection();
			ChannelUnitPortMap map = Context.Configuration.Ports;
			ChannelUnitPortProviderSet providers = new ChannelUnitPortProviderSet();

			for (int i = 0; i < definition.Count; i++)
			{
				StandbyChannelAssignment assignment = definition[i];
				Smu smu = (Smu)assignment.GetSmu();

				if (map[smu.Channel] != null && assignment.CanStandby && assignment.Standby)
				{
					if (assignment.Mode.Equals(StandbyChannelAssignment.OpMode.V))
					{
						map[smu.Channel] = providers.CreateStandbyOn(assignment.GetVBiasIntrinsic(), map[smu.Channel]);
					}
					else if (assignment.Mode.Equals(StandbyChannelAssignment.OpMode.I))
					{
						map[smu.Channel] = providers.CreateStandbyOn(assignment.GetIBiasIntrinsic(), map[smu.Channel]);
					}
					else
					{
						throw new InvalidOperationException();
					}

					standbys.Add(smu);
					turnOns.Add(map[smu.Channel]);
				}
			}

			// The SMUs switched above are passed along so that they are excluded from the
			// non-standby pass.
			ChannelUnit[] nonStandbyUnits = GetNonStandbyUnits((ChannelUnit[])standbys.ToArray(typeof(ChannelUnit)));
			for (int i = 0; i < nonStandbyUnits.Length; i++)
			{
				if (map[nonStandbyUnits[i].Channel] != null)
				{
					map[nonStandbyUnits[i].Channel] = providers.CreateNonStandbyOn(nonStandbyUnits[i], map[nonStandbyUnits[i].Channel]);
				}
			}

			return turnOns;
		}

		/// <summary>
		/// Mirrors SwitchToStandbyOnPorts with standby-off ports, which need no bias value.
		/// </summary>
		private ChannelUnitPortCollection SwtichToStandbyOffPorts()
		{
			ArrayList standbys = new ArrayList();
			ChannelUnitPortCollection turnOffs = new ChannelUnitPortCollection();
			ChannelUnitPortMap map = Context.Configuration.Ports;
			ChannelUnitPortProviderSet providers = new ChannelUnitPortProviderSet();

			for (int i = 0; i < definition.Count; i++)
			{
				StandbyChannelAssignment assignment = definition[i];
				Smu smu = (Smu)assignment.GetSmu();

				if (map[smu.Channel] != null && assignment.CanStandby && assignment.Standby)
				{
					map[smu.Channel] = providers.CreateStandbyOff(smu, map[smu.Channel]);

					standbys.Add(smu);
					turnOffs.Add(map[smu.Channel]);
				}
			}

			ChannelUnit[] nonStandbyUnits = GetNonStandbyUnits((ChannelUnit[])standbys.ToArray(typeof(ChannelUnit)));
			for (int i = 0; i < nonStandbyUnits.Length; i++)
			{
				if (map[nonStandbyUnits[i].Channel] != null)
				{
					map[nonStandbyUnits[i].Channel] = providers.CreateNonStandbyOff(nonStandbyUnits[i], map[nonStandbyUnits[i].Channel]);
				}
			}

			return turnOffs;
		}

		/// <summary>
		/// Keeps the configured units that Array.IndexOf, comparing with Equals, cannot find in
		/// standbys; for units {A,B,C} and standbys {B} the result is {A,C}.
		/// </summary>
		private ChannelUnit[] GetNonStandbyUnits(ChannelUnit[] standbys)
		{
			ChannelUnit[] units = Context.Configuration.GetChannelUnits();
			ArrayList nonStandbys = new ArrayList();

			for (int i = 0; i < units.Length; i++)
			{
				//	O(NM)
				if (Array.IndexOf(standbys, units[i]) == -1)
				{
					nonStandbys.Add(units[i]);
				}
			}

			return (ChannelUnit[])nonStandbys.ToArray(typeof(ChannelUnit));
		}

		private void AssertNotCalibrating()
		{
			//	Only care a case that we have calibration object.
			if (calibration == null)
			{
				return;
			}

			// Suspend is called whenever a calibration object is set; if it returns false,
			// Calibrating is not read and the exception is thrown at once.
			if (!calibration.Automation.Suspend() || calibration.Calibrating)
			{
				throw new CalibratingException();
			}
		}

		private void NotifyStateChanged()
		{
			// Each handler runs on its own and its exception is swallowed, so one failing
			// subscriber cannot stop the others or the Set below.
			Delegate[] invocations = stateChangedHandlerList.GetInvocationList();
			foreach (EventHandler ev in invocations)
			{
				try
				{
					ev(this, EventArgs.Empty);
				}
				catch
				{
				}
			}

			stateChanged.Set();
		}

		private void SetQuery(StandbyChannelDefinition definition)
		{
			for (int i = 0; i < definition.Count; i++)
			{
				StandbyChannelAssignment assignment = definition[i];
				assignment.SetUnitCandidatesQuery(new StandbyChannelAssignment.UnitCandidatesQuery(GetConcreteSmuDescriptors));
				assignment.SetChannelUnitQuery(new StandbyChannelAssignment.ChannelUnitQuery(GetSmu));
				assignment.SetStandbyAvailabilityQuery(new StandbyChannelAssignment.StandbyAvailabilityQuery(TestSmuCanStandby));
			}
		}

		/// <summary>
		/// Pass one collects assignments whose Unit is not among the current descriptors and
		/// removes them after the scan, so the index loop is not disturbed. Pass two appends a
		/// blank assignment for each descriptor that lacks one. For descriptors {S1,S2} and
		/// assignments {S2,S3}, the result is {S2,S1}.
		/// </summary>
		private StandbyChannelDefinition FixUp(StandbyChannelDefinition definition)
		{
			SmuDescriptor[] descriptors = Context.Configuration.Map.GetSmuDescriptors().ToArray();
			ArrayList removeAssignments = new ArrayList();
			for (int i = 0; i < definition.Count; i++)
			{
				StandbyChannelAssignment assignment = definition[i];
				if (Array.IndexOf(descriptors, assignment.Unit) == -1)
				{
					removeAssignments.Add(assignment);
				}
			}

			for (int i = 0; i < removeAssignments.Count; i++)
			{
				definition.Remove((StandbyChannelAssignment)removeAssignments[i]);
			}

			for (int i = 0; i < descriptors.Length; i++)
			{
				if (definition.FindAssignmentFor(descriptors[i]) == null)
				{
					StandbyChannelAssignment assignment = definition.Add();
					assignment.Unit = descriptors[i];
				}
			}

			return definition;
		}

		/// <summary>
		/// Returns the configured descriptors, plus the given unit when it is missing and its
		/// qualifier is not virtual, so the set also holds the asking assignment's own unit.
		/// </summary>
		private SmuDescriptorSet GetConcreteSmuDescriptors(SmuDescriptor unit)
		{
			SmuDescriptorSet descriptors = Context.Configuration.Map.GetSmuDescriptors();
			if (unit != null && descriptors.IndexOf(unit) < 0 && !(unit.Qualifier is IVirtualSmuQualifier))
			{
				descriptors.Add(unit);
			}

			return descriptors;
		}

		private Smu GetSmu(SmuDescriptor unit)
		{
			return (Smu)MapInCtxt((ISmuDescriptor)unit);
		}

		/// <summary>
		/// An SMU counts as able to stand by only when it exists and the configuration's port map
		/// holds a port for its channel.
		/// </summary>
		private bool TestSmuCanStandby(Smu smu)
		{
			if (smu == null)
			{
				return false;
			}

			//	At least the SMU should of a system.
			ChannelUnitPort port = Context.Configuration.Ports[smu.Channel];
			if (port == null)
			{
				return false;
			}

			return true;
		}
		#endregion
		#region Helper stuffs
		private static StandbyChannelDefinition CreateDefinition(ISetupContext context)
		{
			StandbyChannelDefinition definition = new StandbyChannelDefinition();
			SmuDescriptorSet descriptors = context.Configuration.Map.GetSmuDescriptors();

			//	Assignments is certified to set order.
			for (int i = 0; i < descriptors.Count; i++)
			{
				StandbyChannelAssignment assignment = definition.Add();
				assignment.Unit = descriptors[i];
			}

			return definition;
		}
		#endregion

		/// <summary>
		/// No-op subscriber that keeps the event chains non-null.
		/// </summary>
		private static void Fallback(object sender, EventArgs e)
		{
		}
	}
}
