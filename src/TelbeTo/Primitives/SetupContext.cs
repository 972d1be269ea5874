using System;
using Agilent.B1500.Instrumentation.Bus;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// A context made from the frame addresses ("host:port", frame 0 first): it connects to every
	/// frame and reads the configuration from the units.
	/// </summary>
	public class SetupContext : ISetupContext, IDisposable
	{
		public SetupContext(string[] addresses)
		{
			cuios = new ControlUnitIOCollection(addresses);
			try
			{
				configuration = new Configuration(cuios);
			}
			catch
			{
				cuios.Dispose();
				throw;
			}
		}

		public IControlUnitIO Cuio
		{
			get { return cuios[0]; }
		}

		public IControlUnitIOCollection Cuios
		{
			get { return cuios; }
		}

		public Configuration Configuration
		{
			get { return configuration; }
		}

		public void Dispose()
		{
			cuios.Dispose();
		}

		private ControlUnitIOCollection cuios;
		private Configuration configuration;
	}
}
