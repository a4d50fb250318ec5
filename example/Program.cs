/*
 * Every step prints the Status it returns instead of checking it, so a failed step does not stop
 * the run. The order matters: each adapter is connected before its mode is set, the mode is
 * switched to I2C_SPI before the bus handles are used, and each slave is enabled and given its
 * response before the master addresses it.
 */
using onyx_dotnet_api;
using System;

// Lists the adapters, drives the first one's GPIO pins, then talks I2C and SPI from the first
// adapter, as master, to the second, as slave.
var devices = Device.ListDevices();
foreach (var device in devices)
    Console.WriteLine($"{device.SerialNumber}: {device.ConnectionStatus}");

// Needs at least two listed adapters; with fewer, indexing throws before anything is opened.
var master = devices[0];
var slave = devices[1];
Console.WriteLine($"Connect {master.SerialNumber}: {master.Connect()}");
Console.WriteLine($"Connect {slave.SerialNumber}: {slave.Connect()}");
Console.WriteLine($"SetOperationMode GPIO: {master.SetOperationMode(OperationMode.GPIO)}");

var gpio = new GPIOHandle(master);
Console.WriteLine($"SetDirection 0x0F: {gpio.SetDirection(0x0F)}");
Console.WriteLine($"SetPull 0x30: {gpio.SetPull(0x30)}");
Console.WriteLine($"SetOutput 0x05: {gpio.SetOutput(0x05)}");
Console.WriteLine($"Read: {gpio.Read(out var pins)}, pins 0x{pins:X2}");

// Both adapters need this mode: the GPIO mode set above leaves the master refusing I2C and SPI
// commands, and the slave has no mode yet.
Console.WriteLine($"SetOperationMode I2C/SPI: {master.SetOperationMode(OperationMode.I2C_SPI)}, {slave.SetOperationMode(OperationMode.I2C_SPI)}");

var i2cMaster = new I2CHandle(master);
var i2cSlave = new I2CHandle(slave);
Console.WriteLine($"I2C SetSpeed: {i2cMaster.SetSpeed(I2C_Speed.I2C_Speed_400kHz, out var i2cSpeed)}, {i2cSpeed.GetDisplayName()}");
Console.WriteLine($"I2C SlaveEnable 0x42: {i2cSlave.SlaveEnable(0x42)}");
Console.WriteLine($"I2C SlaveSetResponse: {i2cSlave.SlaveSetResponse(new byte[] { 0xCA, 0xFE }, out _)}");
Console.WriteLine($"I2C MasterWrite: {i2cMaster.MasterWrite(0x42, new byte[] { 1, 2, 3 }, 3, out var written)}, {written} bytes");
// Asks for up to 16 bytes but receives only what the master's write delivered.
Console.WriteLine($"I2C SlaveRead: {i2cSlave.SlaveRead(0x42, 16, out var i2cReceived, out _)}, {BitConverter.ToString(i2cReceived)}");
Console.WriteLine($"I2C MasterRead: {i2cMaster.MasterRead(0x42, 2, out var i2cRead, out _)}, {BitConverter.ToString(i2cRead)}");

var spiMaster = new SPIHandle(master);
var spiSlave = new SPIHandle(slave);
Console.WriteLine($"SPI SetSpeed: {spiMaster.SetSpeed(SPI_Speed.SPI_Speed_12MHz, out var spiSpeed)}, {spiSpeed.GetDisplayName()}");
Console.WriteLine($"SPI SlaveEnable: {spiSlave.SlaveEnable()}");
Console.WriteLine($"SPI SlaveSetResponse: {spiSlave.SlaveSetResponse(new byte[] { 0xBE, 0xEF, 0x00 }, out _)}");
// The bytes read back are the slave's response set above, clocked out while the three bytes go in.
Console.WriteLine($"SPI MasterExchange: {spiMaster.MasterExchange(0, new byte[] { 4, 5, 6 }, out var spiIn, 3, out _)}, {BitConverter.ToString(spiIn)}");
Console.WriteLine($"SPI SlaveRead: {spiSlave.SlaveRead(16, out var spiReceived, out _)}, {BitConverter.ToString(spiReceived)}");

Console.WriteLine($"Disconnect: {master.Disconnect()}, {slave.Disconnect()}");
