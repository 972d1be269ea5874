using System;
using Agilent.B1500.Library.ServiceInterface;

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
			if (code == null || !typeof(CodeModule).IsAssignableFrom(code)) throw new ArgumentException("not a code module type", "code");
			if (data == null || !typeof(DataModule).IsAssignableFrom(data)) throw new ArgumentException("not a data module type", "data");
			if (profile == null) throw new ArgumentNullException("profile");
			this.profile = profile;
		}

		public Type Profile
		{
			get { return profile; }
		}

		/// <summary>
		/// True: Save leaves the saved file untouched when it already holds the same module, so
		/// the file's time stamp tells when the module last changed.
		/// </summary>
		public bool ModificationControl
		{
			get { return modificationControl; }
			set { modificationControl = value; }
		}

		private Type profile;
		private bool modificationControl;
	}
}
