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
			string path = GetPath(GetType(), GetAttribute(GetType()));
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
			{
				new XmlSerializer(GetType()).Serialize(stream, this);
			}
		}

		/// <summary>
		/// The saved instance of the module type; ModuleNotFoundException when none is saved.
		/// </summary>
		public static FunctionModule CreateDefaultModuleInstance(Type type)
		{
			if (type == null) throw new ArgumentNullException("type");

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
