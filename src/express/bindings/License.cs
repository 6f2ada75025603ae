/*
 * Holds no state. Its only helper passes native status codes to NativeMethods.CheckResult and
 * returns the result.
 */
namespace kdrive.express.bindings
{
    using System.Runtime.InteropServices;

    public class License
    {
        [return: MarshalAs(UnmanagedType.I1)]
        private static bool validate(int e)
        {
            return NativeMethods.CheckResult(e);
        }
        public License()
        {
        }
    }
}
