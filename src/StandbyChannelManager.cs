/*
 * Keeps a single StandbyChannelControl in a static field and creates it on first use. It is built
 * from the default StandbyChannelDefinition module when one can be created, otherwise from the
 * current configuration. Terminate saves the definition and then, even if saving throws, turns
 * standby off and drops the control. Reset does the same without saving.
 */
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using System.Runtime.CompilerServices;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions
{
	public class StandbyChannelManager
	{
		static StandbyChannelControl control;

		static StandbyChannelManager()
		{
			control = null;
		}

		public static StandbyChannelControl Control
		{
			get { return control != null ? control : control = CreateControl(); }
		}

		public static void Terminate()
		{
			if (control != null)
			{
				try
				{
					control.Definition.Save();
				}
				finally
				{
					StandbyOffAndReset();
				}
			}
		}

		public static void Sync()
		{
			if (control == null)
			{
				control = CreateControl();
			}
			else
			{
				control.Definition.Save();
			}
		}

		public static void Reset()
		{
			StandbyOffAndReset();
		}

		static StandbyChannelControl CreateControl()
		{
			try
			{
				StandbyChannelDefinition definition;
				definition = (StandbyChannelDefinition)Agilent.B1500.Library.FunctionModule.CreateDefaultModuleInstance(typeof(StandbyChannelDefinition));
				return new StandbyChannelControl(Setup.GlobalContext, definition);
			}
			catch (ModuleNotFoundException)
			{
				return new StandbyChannelControl(Setup.GlobalContext);
			}
		}

		static void StandbyOffAndReset()
		{
			if (control != null)
			{
				// Turns off only when on; clearing the field makes the next Control or Sync call
				// build a new control.
				if (control.State == StandbyStates.SmuOn)
				{
					control.StandbyOff();
				}

				control = null;
			}
		}
	}
}
