namespace Agilent.B1500.DataModels
{
	/// <summary>
	/// Describes one measured datum, a column of the rows a measurement delivers; the name, e.g.
	/// "I1", identifies it.
	/// </summary>
	public class DatumDescriptor
	{
		public DatumDescriptor(string name)
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}

		public override bool Equals(object obj)
		{
			DatumDescriptor other = obj as DatumDescriptor;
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
	}
}
