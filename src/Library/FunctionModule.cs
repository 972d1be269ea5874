using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace Agilent.B1500.Library
{
	/// <summary>
	/// Base of a module that is kept as XML between runs: Save writes the instance to the folder
	/// of the profile that its FunctionModule attribute names, in a file named after its type,
	/// e.g. "Agilent.B1500.Instrumentation.Models.TelbeTo.Functions.StandbyChannelDefinition.xml";
	/// CreateDefaultModuleInstance reads it back.
	/// </summary>
	public class FunctionModule
	{
		public FunctionModule()
		{
		}

		public void Save()
		{
			FunctionModuleAttribute attribute = GetAttribute(GetType());
			string path = GetPath(GetType(), attribute);
			byte[] content = Serialize();

			if (attribute.ModificationControl && File.Exists(path) && SameContent(File.ReadAllBytes(path), content))
			{
				return;
			}

			Directory.CreateDirectory(Path.GetDirectoryName(path));
			// Written beside the file first, so a failed write leaves the saved module whole.
			string temporary = path + ".new";
			File.WriteAllBytes(temporary, content);
			File.Move(temporary, path, true);
		}

		/// <summary>
		/// The saved instance of the module type; ModuleNotFoundException when none is saved.
		/// </summary>
		public static FunctionModule CreateDefaultModuleInstance(Type type)
		{
			if (type == null) throw new ArgumentNullException("type");
			if (!typeof(FunctionModule).IsAssignableFrom(type)) throw new ArgumentException(type.FullName + " is not a function module", "type");

			string path = GetPath(type, GetAttribute(type));
			if (!File.Exists(path))
			{
				throw new ModuleNotFoundException("No saved " + type.Name + " at " + path);
			}

			using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				return (FunctionModule)new XmlSerializer(type).Deserialize(stream);
			}
		}

		private byte[] Serialize()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				new XmlSerializer(GetType()).Serialize(stream, this);
				return stream.ToArray();
			}
		}

		private static bool SameContent(byte[] a, byte[] b)
		{
			if (a.Length != b.Length) return false;
			for (int i = 0; i < a.Length; i++)
			{
				if (a[i] != b[i]) return false;
			}
			return true;
		}

		private static FunctionModuleAttribute GetAttribute(Type type)
		{
			FunctionModuleAttribute attribute = (FunctionModuleAttribute)Attribute.GetCustomAttribute(type, typeof(FunctionModuleAttribute));
			if (attribute == null) throw new ArgumentException(type.FullName + " has no FunctionModule attribute", "type");
			return attribute;
		}

		private static string GetPath(Type type, FunctionModuleAttribute attribute)
		{
			PropertyInfo folder = attribute.Profile.GetProperty("Folder", BindingFlags.Public | BindingFlags.Static);
			if (folder == null || folder.PropertyType != typeof(string))
			{
				throw new ArgumentException(attribute.Profile.FullName + " names no folder", "type");
			}
			return Path.Combine((string)folder.GetValue(null, null), type.FullName + ".xml");
		}
	}
}
