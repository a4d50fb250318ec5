// Stand-in for FTDI's FTD2XX_NET wrapper: only the members the library calls. Instead of the D2XX
// driver it talks to the simulated adapters in Adapter.cs, shared by every FTDI object in the process.
using System;
using System.Linq;

namespace FTD2XX_NET
{
    public class FTDI
    {
        /// <summary>
        /// Driver status codes; the library casts them into its own Status.
        /// </summary>
        public enum FT_STATUS
        {
            FT_OK = 0,
            FT_DEVICE_NOT_FOUND = 2,
            FT_DEVICE_NOT_OPENED = 3
        }

        /// <summary>
        /// One record of the driver's device list.
        /// </summary>
        public class FT_DEVICE_INFO_NODE
        {
            public uint Flags;
            public uint Type;
            public uint ID;
            public uint LocId;
            public string SerialNumber;
            public string Description;
            public IntPtr ftHandle;
        }

        Adapter _adapter;

        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            devcount = (uint)Adapter.All.Length;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            lock (Adapter.All)
            {
                for (var i = 0; i < devicelist.Length && i < Adapter.All.Length; i++)
                {
                    // Type, ID and ftHandle are left zero and Description is fixed text, where the
                    // driver reports the real device's values; Flags is 3 for an open adapter and
                    // 2 for a free one.
                    devicelist[i] = new FT_DEVICE_INFO_NODE
                    {
                        Flags = Adapter.All[i].IsOpen ? 3u : 2u,
                        LocId = (uint)i + 1,
                        SerialNumber = Adapter.All[i].SerialNumber,
                        Description = "Simulated USB adapter"
                    };
                }
            }

            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenBySerialNumber(string serialnumber)
        {
            lock (Adapter.All)
            {
                var adapter = Adapter.All.FirstOrDefault(a => a.SerialNumber == serialnumber);
                if (adapter == null) return FT_STATUS.FT_DEVICE_NOT_FOUND;
                if (adapter.IsOpen || _adapter != null) return FT_STATUS.FT_DEVICE_NOT_OPENED;

                adapter.Open();
                _adapter = adapter;
                return FT_STATUS.FT_OK;
            }
        }

        public FT_STATUS Close()
        {
            lock (Adapter.All)
            {
                if (_adapter == null) return FT_STATUS.FT_DEVICE_NOT_OPENED;

                _adapter.IsOpen = false;
                _adapter = null;
                return FT_STATUS.FT_OK;
            }
        }

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            lock (Adapter.All)
            {
                if (_adapter == null) return FT_STATUS.FT_DEVICE_NOT_OPENED;

                _adapter.Receive(dataBuffer.Take(numBytesToWrite));
                numBytesWritten = (uint)numBytesToWrite;
                return FT_STATUS.FT_OK;
            }
        }

        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            lock (Adapter.All)
            {
                if (_adapter == null) return FT_STATUS.FT_DEVICE_NOT_OPENED;

                numBytesRead = 0;
                // Returns at once with whatever the simulated adapter has queued, possibly fewer
                // bytes than asked, where the driver waits for them up to its read timeout.
                while (numBytesRead < numBytesToRead && _adapter.Output.Count > 0)
                    dataBuffer[numBytesRead++] = _adapter.Output.Dequeue();
                return FT_STATUS.FT_OK;
            }
        }

        public FT_STATUS GetRxBytesAvailable(ref uint RxQueue)
        {
            lock (Adapter.All)
            {
                if (_adapter == null) return FT_STATUS.FT_DEVICE_NOT_OPENED;

                RxQueue = (uint)_adapter.Output.Count;
                return FT_STATUS.FT_OK;
            }
        }
    }
}
