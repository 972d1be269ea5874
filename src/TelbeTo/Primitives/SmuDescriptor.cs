using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// Names an SMU, e.g. "SMU102" for slot 2 of frame 1; equal names are the same SMU.
	/// </summary>
	public class SmuDescriptor : IResourceDescriptor, ISmuDescriptor
	{
		public SmuDescriptor()
		{
		}

		public SmuDescriptor(string name)
		{
			this.name = name;
		}

		public SmuDescriptor(string name, IDescriptor qualifier) : this(name)
		{
			this.qualifier = qualifier;
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>The module model of a configured SMU; not saved.</summary>
		[XmlIgnore]
		public IDescriptor Qualifier
		{
			get { return qualifier; }
		}

		public override bool Equals(object obj)
		{
			SmuDescriptor other = obj as SmuDescriptor;
			return other != null && other.name == name;
		}

		public override int GetHashCode()
		{
			return name == null ? 0 : name.GetHashCode();
		}

		public override string ToString()
		{
			return name;
		}

		private string name;
		private IDescriptor qualifier;
	}
}
