using System;

namespace Agilent.B1500.Library
{
	/// <summary>
	/// No saved instance of a function module was found.
	/// </summary>
	public class ModuleNotFoundException : Exception
	{
		public ModuleNotFoundException(string message) : base(message)
		{
		}
	}
}
