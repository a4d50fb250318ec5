using onyx_dotnet_api;
using System;

// Lists the adapters, then drives the first one's GPIO pins.
var devices = Device.ListDevices();
foreach (var device in devices)
    Console.WriteLine($"{device.SerialNumber}: {device.ConnectionStatus}");

var master = devices[0];
Console.WriteLine($"Connect {master.SerialNumber}: {master.Connect()}");
Console.WriteLine($"SetOperationMode GPIO: {master.SetOperationMode(OperationMode.GPIO)}");

var gpio = new GPIOHandle(master);
Console.WriteLine($"SetDirection 0x0F: {gpio.SetDirection(0x0F)}");
Console.WriteLine($"SetPull 0x30: {gpio.SetPull(0x30)}");
Console.WriteLine($"SetOutput 0x05: {gpio.SetOutput(0x05)}");
Console.WriteLine($"Read: {gpio.Read(out var pins)}, pins 0x{pins:X2}");

Console.WriteLine($"Disconnect: {master.Disconnect()}");
