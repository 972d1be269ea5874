using System;

namespace Agilent.B1500.Instrumentation.Models.Spa.Primitives
{
	/// <summary>
	/// A setup that the instrument cannot carry out.
	/// </summary>
	public class SetupException : Exception
	{
		public SetupException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// The instrument reported errors while a setup was applied; the message lists them.
	/// </summary>
	public class GenericSetupException : SetupException
	{
		public GenericSetupException(string message) : base(message)
		{
		}
	}
}
