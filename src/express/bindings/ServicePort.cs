using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace kdrive.express.bindings {

public partial class ServicePort : IDisposable
{
///
///	Constructor
///	<param name="accessPort">
///	        Access port on which the service port shall be opened (see AccessPort::AccessPort)
///	</param>
///
	public ServicePort(AccessPort accessPort)
	{
		// The id returned here is the native handle that every other method passes on; it stays
		// valid until Close or Cleanup releases it.
		sp_ = NativeMethods.kdrive_sp_create(accessPort.GetId());
	}

	private void Destroy()
	{
		Cleanup();
	}

	public void Close()
	{
		// The handle is released first and then zeroed, so any later call passes 0 to the native
		// library and never the stale id.
		NativeMethods.kdrive_sp_release(sp_);
		sp_ = 0;
	}

///	
///	Sets the time to wait for a response.
///	
///	<param name="timeout">
///	Timeout in milliseconds
///	</param>
///	
///	<exception cref="kdrive::express::CommunicationException"/>
///	
	public void SetResponseTimeout(int timeout)
	{
		// A negative timeout wraps to a large unsigned value, so -1 becomes 4294967295
		// milliseconds.
		NativeMethods.CheckResult(NativeMethods.kdrive_sp_set_response_timeout(sp_, (uint)timeout));
	}

///	
///	Used for point-to-point communication: activates connection oriented communication channel.
///	
///	
///	<exception cref="kdrive::express::CommunicationException"/>
///	
	public void SetConnectionOriented([MarshalAs(UnmanagedType.U1)] bool connectionOriented)
	{
		NativeMethods.CheckResult(NativeMethods.kdrive_sp_set_co(sp_, connectionOriented));
	}

///	
///	Returns if connection oriented communication channel is used.
///	
	[return: MarshalAs(UnmanagedType.U1)]
	public bool IsConnectionOriented()
	{
		bool connectionOriented = NativeMethods.kdrive_sp_is_co(sp_);
		// This keeps the object reachable until the native call that reads sp_ has returned.
		System.GC.KeepAlive(this);
		return connectionOriented;
	}

///	
///	Set the application data length of the service. (Used to control the number of telegrams to be transmitted when sending data).
///	
///	
///	<exception cref="kdrive::express::CommunicationException"/>
///	
	public void SetMaxApduLength(int maxApduLength)
	{
		NativeMethods.CheckResult(NativeMethods.kdrive_sp_set_max_apdu_length(sp_, (uint)maxApduLength));
	}

///	
///	Activates/deactivates the usage of extended memory service frames.
///	
///	<exception cref="kdrive::express::CommunicationException"/>
///	
	public void SetExtendedMemoryServicesUsed([MarshalAs(UnmanagedType.U1)] bool extendedUsed)
	{
		NativeMethods.CheckResult(NativeMethods.kdrive_sp_set_ext_memory_services_used(sp_, extendedUsed));
	}

///	
///	Restart access, see also AccessPort::RestartDeviceType0()
///	
///	<param name="individualAddress">
///	Address of device to restart.
///	</param>
///	<exception cref="kdrive::express::CommunicationException"/>
///	<exception cref="kdrive::express::InvalidParameterException"/>
///	
///	
	public void RestartDeviceType0(int individualAddress)
	{
		// Only the low 16 bits of the address are kept, so 0x11001 is sent as 0x1001.
		NativeMethods.CheckResult(NativeMethods.kdrive_sp_restart_device_type0(sp_, (ushort)individualAddress));
	}

///	
///	Switches the programming mode of a device.
///	
///	
///	<param name="individualAddress">
///	Address of the device.
///	</param>
///	<exception cref="kdrive::express::CommunicationException"/>
///	<exception cref="kdrive::express::InvalidParameterException"/>
///	
	public void SwitchProgMode(int individualAddress, [MarshalAs(UnmanagedType.U1)] bool enable)
	{
		NativeMethods.CheckResult(NativeMethods.kdrive_sp_switch_prog_mode(sp_, (ushort)individualAddress, enable));
	}

///	
///	Switches the programming mode of a device.
///	
///	
///	<param name="individualAddress">
///	Address of the device.
///	</param>
///	<param name="maskVersion">
///	Mask version of the device.
///	</param>
///	<exception cref="kdrive::express::CommunicationException"/>
///	<exception cref="kdrive::express::InvalidParameterException"/>
///	
	public void SwitchProgModeMaskBased(int individualAddress, int maskVersion, [MarshalAs(UnmanagedType.U1)] bool enable)
	{
		NativeMethods.CheckResult(NativeMethods.kdrive_sp_switch_prog_mode_mask_based(sp_, (ushort)individualAddress, (ushort)maskVersion, enable));
	}

///	
///	Switches the programming mode of a device.
///	
///	
///	<param name="individualAddress">
///	Address of the device.
///	</param>
///	<exception cref="kdrive::express::CommunicationException"/>
///	<exception cref="kdrive::express::InvalidParameterException"/>
///	
	public void SwitchProgModePropertyBased(int individualAddress, [MarshalAs(UnmanagedType.U1)] bool enable)
	{
		NativeMethods.CheckResult(NativeMethods.kdrive_sp_switch_prog_mode_property_based(sp_, (ushort)individualAddress, enable));
	}

///	
///	Switches the programming mode of a device.
///	
///	
///	<param name="individualAddress">
///	Address of the device.
///	</param>
///	<exception cref="kdrive::express::CommunicationException"/>
///	<exception cref="kdrive::express::InvalidParameterException"/>
///	
	public void SwitchProgModeMemoryMapped(int individualAddress, [MarshalAs(UnmanagedType.U1)] bool enable)
	{
		NativeMethods.CheckResult(NativeMethods.kdrive_sp_switch_prog_mode_memory_mapped(sp_, (ushort)individualAddress, enable));
	}

///	
///	Gets the memory contents of a device
///	
///	
///	<param name="individualAddress">
///	Address of the device.
///	</param>
///	<param name="memoryAddress">
///	Address to start
///	</param>
///	<param name="number">
///	Number of bytes to read.
///	</param>
///	<param name="data">
///	Array to receive the data
///	</param>
///	
///	<returns>
///	Memory address following the bytes read.
///	</returns>
///	
///	<exception cref="kdrive::express::CommunicationException"/>
///	<exception cref="kdrive::express::InvalidParameterException"/>
///	
///	<exception cref="kdrive::express::TooManyDevicesInProgrammingModeException"/>
///	
///	<exception cref="kdrive::express::AccessDeniedException"/>
///	
	public int MemoryBlockRead(int individualAddress, int memoryAddress, int number, out byte[] data)
	{
		// The ref overload moves this copy past the bytes it reads, and the copy is returned. The
		// caller's memoryAddress is left unchanged.
		int a = memoryAddress;
		data = MemoryBlockRead(individualAddress, ref a, number);
		return a;
	}

	private unsafe byte[] MemoryBlockRead(int individualAddress, ref int memoryAddress, int number)
	{
		// Read in pieces of at most maxDataLength bytes; memoryAddress ends just past the last one.
		byte[] data = new byte[number];
		fixed (byte* p = data)
		{
			for (int offset = 0; offset < number; offset += maxDataLength)
			{
				int length = Math.Min(maxDataLength, number - offset);
				NativeMethods.CheckResult(NativeMethods.kdrive_sp_memory_read(sp_, (ushort)individualAddress, (ushort)memoryAddress, p + offset, (uint)length));
				memoryAddress += length;
			}
		}
		return data;
	}

///	
///	Write new individual address to device. The device must be in programming mode
///	
///	
///	<param name="newIndividualAddress">
///	New individual address
///	</param>
///	<exception cref="kdrive::express::CommunicationException"/>
///	<exception cref="kdrive::express::InvalidParameterException"/>
///	
	public void IndividualAddressProgModeWrite(int newIndividualAddress)
	{
		NativeMethods.CheckResult(NativeMethods.kdrive_sp_ind_addr_prog_mode_write(sp_, (ushort)newIndividualAddress));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private static unsafe bool validate(int e, std.basic_string* strError)
	{
		// The error-string pointer is handed on unchanged, and whatever CheckResult returns is
		// returned here.
		return NativeMethods.CheckResult(e, strError);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private static bool validate(int e)
	{
		return NativeMethods.CheckResult(e);
	}

	private void Cleanup()
	{
		// Close has already released the handle when sp_ is 0.
		if (sp_ != 0)
		{
			NativeMethods.kdrive_sp_release(sp_);
			sp_ = 0;
		}
	}

	[HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		// Explicit disposal and collection release the handle the same way.
		Cleanup();
	}

	public void Dispose()
	{
		Dispose(true);
		// This is called only after Dispose(true) has returned without throwing, so the object is
		// not cleaned up a second time during finalization.
		System.GC.SuppressFinalize(this);
	}

	static ServicePort()
	{
		// These limits are set once per type and shared by every ServicePort instance.
		maxNetworkParameterResponses = 100;
		maxDevicesInProgMode = 25;
		maxDataLength = 60;
	}

	private static int maxDataLength;

	private static int maxDevicesInProgMode;

	private static int maxNetworkParameterResponses;

	private int sp_;
}
}
