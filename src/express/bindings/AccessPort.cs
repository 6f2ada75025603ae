/*
 * Wraps an integer handle to a native access port, created by kdrive_ap_create and kept in ap_.
 * The public methods forward this handle to kdrive_ap_* imports and pass the returned status codes
 * to validate. Opening over USB, IP tunneling or IP routing registers a telegram callback when
 * validate returns true. Native telegrams are copied into byte arrays for TelegramEvent, and
 * native event numbers are cast to AccessPortEvent for NotificationEvent. The notification
 * callback is connected in the constructor and stays until release, while the telegram callback
 * follows each open and Close. Dispose unhooks both callbacks and releases the handle once.
 */
namespace kdrive.express.bindings
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The event numbers the native side raises through the notification callback.
    /// </summary>
    public enum AccessPortEvent
    {
        /// <summary>
        /// onNotificationCallback casts these numbers without checking them, so a number outside
        /// this list arrives as an undefined AccessPortEvent value.
        /// </summary>
        Error = 0,
        Opening = 1,
        Opened = 2,
        Closing = 3,
        Closed = 4
    }

    public partial class AccessPort : IDisposable
    {
        /// <summary>
        /// Cdecl must match the calling convention the native library uses when it invokes the
        /// registered function pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void CallbackDelegate(byte* telegram, uint telegram_len);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void NotificationCallbackDelegate(int ap, uint e, void* user_data);
        public delegate void TelegramEventHandler(object sender, byte[] telegram);
        public delegate void NotificationEventHandler(object sender, AccessPortEvent e);

        /// <summary>
        /// Stored in fields so the marshalled delegates stay reachable and are not collected while
        /// native code may still call them.
        /// </summary>
        private  AccessPort.CallbackDelegate callbackDelegate_;
        private  AccessPort.NotificationCallbackDelegate notificationCallbackDelegate_;
        /// <summary>
        /// Key returned when the telegram callback was registered. 0 means no callback is
        /// registered, and disconnectCallback relies on this.
        /// </summary>
        private int key_;
        /// <summary>
        /// Native handle. -1 marks a failed create or a released port, and releaseResources checks
        /// for it.
        /// </summary>
        private int ap_;
        /// <summary>
        /// These limits are assigned once by the static constructor.
        /// </summary>
        private static int maxTelegramLength;
        private static int maxDataLength;
        private static int maxAdditionalIndividualAddresses;
        private static int maxIpDevices;

        //
        // constructor
        //
        public AccessPort()
        {
            key_ = 0;
            ap_ = kdrive_ap_create();
            // When kdrive_ap_create returns -1, validate receives a non-zero code instead of 0.
            // The notification callback is connected right after creation, before any open.
            validate(ap_ != -1 ? 0 : 7);
            connectNotificationCallback();

        }

        private void destroy()
        {
            releaseResources();
        }
        // logical property getters and setters
        public int GetId()
        {
            return ap_;
        }

        //
        // set keyring
        //
        public void SetKeyring(Keyring keyring)
        {
            int keyringId = keyring.GetId();
            // The keyring's own id is passed, so keyring must be non-null. KeepAlive keeps this
            // instance reachable until the native call has returned.
            validate(kdrive_ap_set_keyring(ap_, keyringId)); GC.KeepAlive(this);
        }

        public int EnumerateUsb()
        {
            // The native count is unsigned. The cast to int keeps the bit pattern, so a value
            // above int.MaxValue comes back negative.
            uint ret = kdrive_ap_enum_usb(ap_);
            GC.KeepAlive(this);
            return (int)ret;
        }

        //
        // open USB tunneling
        //
        public void OpenUsb(int interfaceIndex)
        {
            // In an unchecked context the (uint) cast turns -1 into 4294967295. The telegram
            // callback is hooked up only when validate returns true, which is also how the IP open
            // methods behave.
            if (validate(kdrive_ap_open_usb(ap_, (uint)interfaceIndex)))
            {
                connectCallback();
            }
        }

        public KnxNetIpDeviceDescription ReadIpDeviceInfo(string address, string interfaceAddress)
        {
            return ReadIpDeviceInfo(address, /*default port*/ 0, interfaceAddress);
        }

        public KnxNetIpDeviceDescription ReadIpDeviceInfo(string address, int port)
        {
            return ReadIpDeviceInfo(address, port, /*no specific interface*/ null);
        }

        public KnxNetIpDeviceDescription ReadIpDeviceInfo(string address)
        {
            return ReadIpDeviceInfo(address, /*default port*/ 0, /*no specific interface*/ null);
        }

        //
        // open IP tunneling
        //
        public void OpenIpTunneling(string address)
        {
            OpenIpTunneling(address, 0);
        }

        public void SetTunnelingPortUserId(int userId)
        {
            // (byte) keeps only the low 8 bits, so a user id of 260 is sent as 4.
            validate(kdrive_ap_set_ip_tunn_user_id(ap_, (byte)userId)); GC.KeepAlive(this);
        }

        public void SetTunnelingPortRequestedIndividualAddress(int address)
        {
            // (ushort) keeps the low 16 bits, so 0x11105 is sent as 0x1105. The other
            // address-taking methods truncate the same way.
            validate(kdrive_ap_set_ip_tunn_requested_ia(ap_, (ushort)address)); GC.KeepAlive(this);
        }

        public unsafe void OpenIpRouting([MarshalAs(UnmanagedType.I1)] bool secured)
        {
            if (validate(kdrive_ap_open_ip_rout(ap_, null, null, secured)))
            {
                connectCallback();
            }
        }

        //
        // close access port
        //
        public void Close()
        {
            // The telegram callback is removed before the port closes. The notification callback
            // stays connected, so NotificationEvent can still fire after Close until
            // releaseResources clears it.
            disconnectCallback();
            validate(kdrive_ap_close(ap_));
            GC.KeepAlive(this);
        }

        //
        // determine status of the access port
        //
        [return: MarshalAs(UnmanagedType.I1)]
        public bool IsOpen()
        {
            bool result = kdrive_ap_is_open(ap_);
            GC.KeepAlive(this);
            return result;
        }

        public void GroupValueRead(int address)
        {
            validate(kdrive_ap_group_read(ap_, (ushort)address)); GC.KeepAlive(this);
        }

        public void EnableQueue([MarshalAs(UnmanagedType.I1)] bool enabled)
        {
            validate(kdrive_ap_enable_queue(ap_, enabled)); GC.KeepAlive(this);
        }

        public void SetAccessPortIndividualAddress(int address)
        {
            validate(kdrive_ap_set_ind_addr(ap_, (ushort)address));
            GC.KeepAlive(this);
        }

        public void SetAccessPortTunnelIndividualAddress(int address)
        {
            validate(kdrive_ap_set_tunnel_ind_addr(ap_, (ushort)address)); GC.KeepAlive(this);
        }

        public void ConnectPacketTrace()
        {
            validate(kdrive_ap_packet_trace_connect(ap_)); GC.KeepAlive(this);
        }

        public void DisconnectPacketTrace()
        {
            validate(kdrive_ap_packet_trace_disconnect(ap_)); GC.KeepAlive(this);
        }

        private TelegramEventHandler telegramHandlers_;

        public event TelegramEventHandler TelegramEvent
        {
            // Synchronized locks on the instance, so concurrent add and remove calls cannot lose
            // each other's handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.telegramHandlers_ = (TelegramEventHandler)Delegate.Combine(this.telegramHandlers_, value);
                GC.KeepAlive(this);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.telegramHandlers_ = (TelegramEventHandler)Delegate.Remove(this.telegramHandlers_, value);
                GC.KeepAlive(this);
            }
        }

        [SpecialName]
        protected void raise_TelegramEvent(object sender, byte[] telegram)
        {
            // The field is copied into a local first, so a concurrent remove cannot null it
            // between the check and the call.
            TelegramEventHandler handlers = this.telegramHandlers_;
            if (handlers != null)
            {
                handlers(sender, telegram);
            }
        }

        private NotificationEventHandler notificationHandlers_;

        public event NotificationEventHandler NotificationEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.notificationHandlers_ = (NotificationEventHandler)Delegate.Combine(this.notificationHandlers_, value);
                GC.KeepAlive(this);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.notificationHandlers_ = (NotificationEventHandler)Delegate.Remove(this.notificationHandlers_, value);
                GC.KeepAlive(this);
            }
        }

        [SpecialName]
        protected void raise_NotificationEvent(object sender, AccessPortEvent e)
        {
            NotificationEventHandler handlers = this.notificationHandlers_;
            if (handlers != null)
            {
                handlers(sender, e);
            }
        }

        private void disconnectCallback()
        {
            // Resetting key_ to 0 afterwards makes a second call do nothing.
            if (key_ != 0)
            {
                validate(kdrive_ap_remove_telegram_callback(ap_, (uint)key_));
                key_ = 0;
            }
        }

        private unsafe void disconnectNotificationCallback()
        {
            // Passing a null callback clears the native event callback for this handle.
            kdrive_set_event_callback(ap_, null, null);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Copies telegram_len bytes out of native memory into a new managed array, which
        /// subscribers may keep after the callback returns. This port is passed as the sender.
        /// </summary>
        private unsafe void onTelegramCallback(byte* telegram, uint telegram_len)
        {
            byte[] bytes = new byte[telegram_len];
            Marshal.Copy((IntPtr)telegram, bytes, 0, (int)telegram_len);
            TelegramEventHandler handlers = this.telegramHandlers_;
            if (handlers != null)
            {
                handlers(this, bytes);
            }
        }

        /// <summary>
        /// ap and user_data are not used. The port identity comes from this instance.
        /// </summary>
        private unsafe void onNotificationCallback(int ap, uint e, void* user_data)
        {
            NotificationEventHandler handlers = this.notificationHandlers_;
            if (handlers != null)
            {
                handlers(this, (AccessPortEvent)e);
            }
        }

        [return: MarshalAs(UnmanagedType.I1)]
        private unsafe static bool validate(int e, std.basic_string* strError)
        {
            // Both overloads return whatever NativeMethods.CheckResult decides. Callers that
            // branch on success use the returned bool; the others discard it.
            return NativeMethods.CheckResult(e, strError);
        }

        [return: MarshalAs(UnmanagedType.I1)]
        private unsafe static bool validate(int e)
        {
            return NativeMethods.CheckResult(e);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.I1)] bool disposing)
        {
            // disposing is not consulted, so the same release happens on either path.
            releaseResources();
        }

        public void Dispose()
        {
            Dispose(true);
            // SuppressFinalize tells the runtime that no finalizer run is needed after an explicit
            // Dispose.
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        public void OpenIpTunneling(string address, int port)
        {
            // The single-argument overload arrives here with port 0. The (ushort) cast keeps the
            // low 16 bits of the port.
            if (validate(kdrive_ap_open_ip(ap_, address, (ushort)port)))
            {
                connectCallback();
            }
        }

        public unsafe KnxNetIpDeviceDescription ReadIpDeviceInfo(string address, int port, string interfaceAddress)
        {
            IpDeviceInfo info;
            // The native call fills info in place. Its raw fields are then converted into a
            // KnxNetIpDeviceDescription.
            validate(kdrive_ap_read_ip_device_info(ap_, address, (ushort)port, interfaceAddress, &info));
            GC.KeepAlive(this);
            KnxNetIpDeviceDescription description = new KnxNetIpDeviceDescription();
            // new string(sbyte*) reads up to the first zero byte, so each text buffer must be
            // zero-terminated within its fixed size.
            description.SetIpAddress(new string(info.ipAddress));
            // A zero first byte means an empty interface address, which is reported as null rather
            // than as an empty string.
            description.SetNetworkInterface(info.interfaceAddress[0] != 0 ? new string(info.interfaceAddress) : null);
            description.SetDeviceName(new string(info.deviceName));
            description.SetIndividualAddress(info.individualAddress);
            // The MAC address and serial number are each copied as exactly 6 bytes into new
            // arrays, independent of the native struct.
            description.SetMacAddress(new ReadOnlySpan<byte>(info.macAddress, 6).ToArray());
            description.SetSerialNumber(new ReadOnlySpan<byte>(info.serialNumber, 6).ToArray());
            // Each flag byte counts as true for any non-zero value, so 2 reads as true just as 1
            // does.
            description.SetProgrammingMode(info.progMode != 0);
            description.SetSecuritySupported(info.securitySupported != 0);
            description.SetTunnelingSecure(info.tunnelingSecure != 0);
            description.SetManagementSecure(info.managementSecure != 0);
            List<TunnelingSlotInfo> slots = new List<TunnelingSlotInfo>();
            // slotCount picks how many of the 8 slot entries are used. With slotCount 2, two
            // TunnelingSlotInfo objects are built from slotAddress[0..1] and slotStatus[0..1].
            for (uint i = 0; i < info.slotCount; i++)
            {
                slots.Add(new TunnelingSlotInfo(info.slotAddress[i], info.slotStatus[i]));
            }
            description.SetTunnelingSlots(slots);
            return description;
        }

        private unsafe void connectCallback()
        {
            // A new delegate is created on each open and stored in the field before registration,
            // so the instance native code holds stays reachable.
            callbackDelegate_ = new CallbackDelegate(onTelegramCallback);
            uint key;
            validate(kdrive_ap_register_telegram_callback(ap_, callbackDelegate_, &key));
            // The unsigned key is stored as int, and disconnectCallback casts it back to uint.
            key_ = (int)key;
        }

        private unsafe void connectNotificationCallback()
        {
            notificationCallbackDelegate_ = new NotificationCallbackDelegate(onNotificationCallback);
            // The delegate field is assigned before the native call, so it is already rooted when
            // native code first receives the pointer.
            kdrive_set_event_callback(ap_, notificationCallbackDelegate_, null);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Releases the native port once; after that ap_ is -1, so a second call does nothing.
        /// </summary>
        private void releaseResources()
        {
            if (ap_ != -1)
            {
                // Both callbacks are detached before kdrive_ap_release, while ap_ still names the
                // live handle.
                disconnectCallback();
                disconnectNotificationCallback();
                kdrive_ap_release(ap_);
                ap_ = -1;
            }
        }

        /// <summary>
        /// The native layout of a KNXnet/IP device description; an empty interface address means
        /// none was given.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private unsafe struct IpDeviceInfo
        {
            public fixed sbyte ipAddress[16];
            public fixed sbyte interfaceAddress[16];
            public fixed sbyte deviceName[32];
            public ushort individualAddress;
            public fixed byte macAddress[6];
            public fixed byte serialNumber[6];
            public byte progMode;
            public byte securitySupported;
            public byte tunnelingSecure;
            public byte managementSecure;
            public fixed ushort slotAddress[8];
            public fixed ushort slotStatus[8];
            public uint slotCount;
        }

        /// <summary>
        /// Entry points of the native kdrive library. Most return an int status code that the
        /// wrappers pass to validate.
        /// </summary>
        [DllImport("kdrive")]
        private static extern int kdrive_ap_create();

        [DllImport("kdrive")]
        private static extern int kdrive_ap_release(int ap);

        [DllImport("kdrive")]
        private static extern int kdrive_ap_set_keyring(int ap, int keyring);

        [DllImport("kdrive")]
        private static extern uint kdrive_ap_enum_usb(int ap);

        [DllImport("kdrive")]
        private static extern int kdrive_ap_open_usb(int ap, uint iface);

        [DllImport("kdrive")]
        private static extern int kdrive_ap_open_ip(int ap, string address, ushort port);

        [DllImport("kdrive")]
        private static extern unsafe int kdrive_ap_open_ip_rout(int ap, sbyte* multicastAddress, sbyte* interfaceAddress, [MarshalAs(UnmanagedType.U1)] bool secured);

        [DllImport("kdrive")]
        private static extern unsafe int kdrive_ap_read_ip_device_info(int ap, string address, ushort port, string interfaceAddress, IpDeviceInfo* info);

        [DllImport("kdrive")]
        private static extern int kdrive_ap_set_ip_tunn_user_id(int ap, byte userId);

        [DllImport("kdrive")]
        private static extern int kdrive_ap_set_ip_tunn_requested_ia(int ap, ushort address);

        [DllImport("kdrive")]
        private static extern int kdrive_ap_close(int ap);

        [DllImport("kdrive")]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool kdrive_ap_is_open(int ap);

        [DllImport("kdrive")]
        private static extern int kdrive_ap_group_read(int ap, ushort address);

        [DllImport("kdrive")]
        private static extern int kdrive_ap_enable_queue(int ap, [MarshalAs(UnmanagedType.U1)] bool enabled);

        [DllImport("kdrive")]
        private static extern int kdrive_ap_set_ind_addr(int ap, ushort address);

        [DllImport("kdrive")]
        private static extern int kdrive_ap_set_tunnel_ind_addr(int ap, ushort address);

        [DllImport("kdrive")]
        private static extern int kdrive_ap_packet_trace_connect(int ap);

        [DllImport("kdrive")]
        private static extern int kdrive_ap_packet_trace_disconnect(int ap);

        [DllImport("kdrive")]
        private static extern unsafe int kdrive_ap_register_telegram_callback(int ap, CallbackDelegate callback, uint* key);

        [DllImport("kdrive")]
        private static extern int kdrive_ap_remove_telegram_callback(int ap, uint key);

        [DllImport("kdrive")]
        private static extern unsafe void kdrive_set_event_callback(int ap, NotificationCallbackDelegate callback, void* userData);

        static AccessPort()
        {
            // Runs once, before the class is first used, and sets the shared limits for all
            // instances.
            AccessPort.maxTelegramLength = 128;
            AccessPort.maxDataLength = 60;
            AccessPort.maxAdditionalIndividualAddresses = 25;
            AccessPort.maxIpDevices = 50;
        }
    }
}
