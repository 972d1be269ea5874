/*
 * Read-only, indexed access to an ordered set of resource descriptors.
 */
namespace Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface
{
	public interface IResourceDescriptorSet
	{
		int Count { get; }

		IResourceDescriptor this[int index] { get; }
	}
}
