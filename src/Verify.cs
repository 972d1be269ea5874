/*
 * Null guards that pass each argument to Throw.ForNull and hand it back unchanged, so a check fits
 * inline in an expression such as UnitDiagnosisItem's this(...) chains. The typed overloads return
 * the argument's own type, so callers need no cast; the object overload takes anything else and
 * returns object.
 */
namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions
{
    #region using-directive(s)
    using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
	using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;
    #endregion

    class Verify
    {
        public static Agilent.B1500.DataModels.DatumDescriptorSet NotNull(Agilent.B1500.DataModels.DatumDescriptorSet data)
        {
            Throw.ForNull(data);
            return data;
        }

        public static IResourceDescriptor NotNull(IResourceDescriptor descriptor)
        {
            Throw.ForNull(descriptor);
            return descriptor;
        }

        public static Agilent.B1500.DataModels.IDescriptor NotNull(Agilent.B1500.DataModels.IDescriptor descriptor)
        {
            Throw.ForNull(descriptor);
            return descriptor;
        }

		public static ISetupContext NotNull(ISetupContext context)
        {
            Throw.ForNull(context);
            return context;
        }

        public static object NotNull(object obj)
        {
            Throw.ForNull(obj);
            return obj;
        }
    }
}
