/*
 * Runs the bindings end to end. It opens a USB access port, reads a group value and a KNXnet/IP
 * device description, and uses a service port to move device 0x1101 to address 0x1105 and read its
 * memory. It then decodes a DPT-11 date. Any KdriveException ends the run with its message.
 */
using System;
using kdrive;
using kdrive.express.bindings;

// Goes through the jobs of the bindings: here on the stand-in for the native library (stubs/).
try
{
    using AccessPort port = new AccessPort();
    // Handlers are attached before opening, so the open events and the read's telegram are
    // printed.
    port.NotificationEvent += (sender, e) => Console.WriteLine($"event: {e}");
    port.TelegramEvent += (sender, telegram) => Console.WriteLine($"telegram: {BitConverter.ToString(telegram)}");
    Console.WriteLine($"USB interfaces: {port.EnumerateUsb()}");
    port.OpenUsb(0);
    port.GroupValueRead(0x0902);

    KnxNetIpDeviceDescription device = port.ReadIpDeviceInfo("127.0.0.1");
    Console.WriteLine($"KNXnet/IP device: {device.GetDeviceName()} at {device.GetIpAddress()}, address 0x{device.GetIndividualAddress():X4}, {device.GetTunnelingSlots().Count} tunnelling slots");

    using ServicePort servicePort = new ServicePort(port);
    servicePort.SwitchProgMode(0x1101, true);
    servicePort.IndividualAddressProgModeWrite(0x1105);
    servicePort.SwitchProgMode(0x1105, false);
    byte[] data;
    // Memory 0x0117 holds the device's address, so this shows that 0x1105 took effect.
    servicePort.MemoryBlockRead(0x1105, 0x0117, 2, out data);
    Console.WriteLine($"memory 0x0117 of device 0x1105: {BitConverter.ToString(data)}");
    try
    {
        // The device no longer answers at its old address, so this read is expected to throw.
        servicePort.MemoryBlockRead(0x1101, 0x0117, 2, out data);
    }
    catch (KdriveException e)
    {
        Console.WriteLine($"device 0x1101: {e.Message}");
    }

    int year = 0, month = 0, day = 0;
    Datapoint.Decode_DPT11(new byte[] { 0x0D, 0x0C, 0x18 }, ref year, ref month, ref day);
    Console.WriteLine($"DPT-11 date: {year:D4}-{month:D2}-{day:D2}");
    port.Close();
}
catch (KdriveException e)
{
    Console.WriteLine($"kdrive error: {e.Message}");
}
