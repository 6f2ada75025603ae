/*
 * Declares the native entry points of the kdrive library and the helper that turns their integer
 * result codes into exceptions. A result of 0 means success. Any other code is looked up with
 * kdrive_get_error_message into a 128-byte basic_string buffer, and that text becomes the
 * KdriveException message.
 */
namespace kdrive.express.bindings.std
{
    /// <summary>
    /// Holds one native error message text, 128 bytes long and zero-terminated.
    /// </summary>
    public unsafe struct basic_string
    {
        /// <summary>
        /// A fixed buffer is stored inline, so the struct is exactly these 128 bytes and its text
        /// field can be handed to native code as a pointer.
        /// </summary>
        public fixed sbyte text[128];
    }
}

namespace kdrive.express.bindings
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The native calls shared by the bindings, and the check that turns their result codes into
    /// exceptions.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Every import below binds to this library name, and the runtime loads it on the first
        /// call rather than at startup.
        /// </summary>
        private const string library = "kdrive";

        [DllImport(library)]
        internal static extern unsafe void kdrive_get_error_message(int e, sbyte* str, uint len);

        [DllImport(library)]
        internal static extern int kdrive_keyring_remove(int keyring);

        /// <summary>
        /// The array is passed together with its length, since the native side receives only a
        /// pointer to the first byte.
        /// </summary>
        [DllImport(library)]
        internal static extern int kdrive_dpt_decode_dpt11(byte[] data, uint length, ref int year, ref int month, ref int day);

        [DllImport(library)]
        internal static extern int kdrive_sp_create(int ap);

        [DllImport(library)]
        internal static extern int kdrive_sp_release(int sp);

        [DllImport(library)]
        internal static extern int kdrive_sp_set_response_timeout(int sp, uint timeout);

        /// <summary>
        /// U1 makes bool cross as a single byte instead of the four-byte default for bool in
        /// P/Invoke. The same holds for each bool parameter below and for the return of
        /// kdrive_sp_is_co.
        /// </summary>
        [DllImport(library)]
        internal static extern int kdrive_sp_set_co(int sp, [MarshalAs(UnmanagedType.U1)] bool enabled);

        [DllImport(library)]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static extern bool kdrive_sp_is_co(int sp);

        [DllImport(library)]
        internal static extern int kdrive_sp_set_max_apdu_length(int sp, uint length);

        [DllImport(library)]
        internal static extern int kdrive_sp_set_ext_memory_services_used(int sp, [MarshalAs(UnmanagedType.U1)] bool enabled);

        [DllImport(library)]
        internal static extern int kdrive_sp_restart_device_type0(int sp, ushort address);

        [DllImport(library)]
        internal static extern int kdrive_sp_switch_prog_mode(int sp, ushort address, [MarshalAs(UnmanagedType.U1)] bool enable);

        [DllImport(library)]
        internal static extern int kdrive_sp_switch_prog_mode_mask_based(int sp, ushort address, ushort maskVersion, [MarshalAs(UnmanagedType.U1)] bool enable);

        [DllImport(library)]
        internal static extern int kdrive_sp_switch_prog_mode_property_based(int sp, ushort address, [MarshalAs(UnmanagedType.U1)] bool enable);

        [DllImport(library)]
        internal static extern int kdrive_sp_switch_prog_mode_memory_mapped(int sp, ushort address, [MarshalAs(UnmanagedType.U1)] bool enable);

        [DllImport(library)]
        internal static extern unsafe int kdrive_sp_memory_read(int sp, ushort address, ushort memoryAddress, byte* data, uint length);

        [DllImport(library)]
        internal static extern int kdrive_sp_ind_addr_prog_mode_write(int sp, ushort address);

        /// <summary>
        /// True for 0; any other code throws a KdriveException with the native text for it.
        /// </summary>
        internal static unsafe bool CheckResult(int e)
        {
            return CheckResult(e, null);
        }

        /// <summary>
        /// As CheckResult(int), and the text is copied into strError too where it isn't null.
        /// </summary>
        internal static unsafe bool CheckResult(int e, std.basic_string* strError)
        {
            // Only 0 counts as success. No path returns false, so a caller that gets a result at
            // all always gets true.
            if (e == 0)
            {
                return true;
            }
            // The buffer is a local, so its fixed field is already immovable and can be passed as
            // a pointer without a fixed statement. The 128 passed as length matches the buffer
            // size.
            std.basic_string message;
            kdrive_get_error_message(e, message.text, 128);
            if (strError != null)
            {
                *strError = message;
            }
            // The string is read up to the first zero byte. The exception is thrown even when
            // strError was filled, so that copy is only seen by code that catches the exception.
            throw new KdriveException(new string(message.text));
        }
    }
}
