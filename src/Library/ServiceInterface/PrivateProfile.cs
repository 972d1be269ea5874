using System;
using System.IO;

namespace Agilent.B1500.Library.ServiceInterface
{
	/// <summary>
	/// The profile of the user who runs the program: function modules that name it keep their
	/// saved instances in its Folder.
	/// </summary>
	public static class PrivateProfile
	{
		/// <summary>
		/// The folder of the saved modules; by default "TelbeTo/PrivateProfile" under the user's
		/// local application data. A program or a test may point it elsewhere.
		/// </summary>
		public static string Folder
		{
			get { return folder; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				folder = value;
			}
		}

		private static string folder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TelbeTo"), "PrivateProfile");
	}
}
