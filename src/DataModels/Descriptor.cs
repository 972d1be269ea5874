/*
 * Holds a name and its description. Equality and hash code use the name alone, so descriptors that
 * differ only in description are equal.
 */
namespace Agilent.B1500.DataModels
{
	/// <summary>
	/// A name with a description; two descriptors are equal when their names are.
	/// </summary>
	public class Descriptor : IDescriptor
	{
		/// <summary>
		/// The description defaults to the empty string.
		/// </summary>
		public Descriptor(string name) : this(name, string.Empty)
		{
		}

		public Descriptor(string name, string description)
		{
			this.name = name;
			this.description = description;
		}

		public string Name
		{
			get { return name; }
		}

		public string Description
		{
			get { return description; }
		}

		public override bool Equals(object obj)
		{
			Descriptor other = obj as Descriptor;
			return other != null && other.name == name;
		}

		public override int GetHashCode()
		{
			// A null name hashes to 0, which fits Equals, where two null names compare equal.
			return name == null ? 0 : name.GetHashCode();
		}

		public override string ToString()
		{
			return name;
		}

		private string name;
		private string description;
	}
}
