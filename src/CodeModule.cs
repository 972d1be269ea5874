/*
 * Declares an empty CodeModule subclass that inherits everything from the library base.
 */
using Agilent.B1500.Library.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions
{
    public class CodeModule : Library.ServiceInterface.CodeModule
    {
    }
}
