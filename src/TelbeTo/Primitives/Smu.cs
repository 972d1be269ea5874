/*
 * A ChannelUnit subtype with nothing of its own; callers find SMUs by testing unit is Smu.
 */
namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// A source/measure unit.
	/// </summary>
	public class Smu : ChannelUnit
	{
		public Smu(SmuDescriptor descriptor, Slot slot, string model, string revision)
			: base(descriptor, slot, model, revision)
		{
		}
	}
}
