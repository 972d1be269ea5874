using System;

namespace Agilent.B1500.Library
{
	/// <summary>
	/// Names the code and data module types of a function module and the profile whose folder
	/// keeps its saved instance. The profile type has a public static string property Folder.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public sealed class FunctionModuleAttribute : Attribute
	{
		public FunctionModuleAttribute(Type code, Type data, Type profile)
		{
			this.profile = profile;
		}

		public Type Profile
		{
			get { return profile; }
		}

		/// <summary>Whether changes to the saved module are controlled; kept for the module's owner.</summary>
		public bool ModificationControl
		{
			get { return modificationControl; }
			set { modificationControl = value; }
		}

		private Type profile;
		private bool modificationControl;
	}
}
