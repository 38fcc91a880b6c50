// Stand-in for FTD2XX_NET, the managed wrapper of FTDI's D2XX USB driver, which no package
// registry serves; the driver and the cable are hardware. It holds only the members that
// 123FTDIConnection calls and keeps the cables in memory: a test plugs an FtdiCable in, plays the
// unit at the far end of its wire (Written, Send) and can unplug it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace FTD2XX_NET
{
    /// <summary>
    /// One cable plugged into this machine, and the wire to the unit behind it.
    /// </summary>
    public class FtdiCable
    {
        private readonly List<byte> _rxBuffer = new List<byte>();

        public FtdiCable()
        {
            Type = FTDI.FT_DEVICE.FT_DEVICE_232R;
        }

        public string SerialNumber { get; set; }
        public string Description { get; set; }
        public FTDI.FT_DEVICE Type { get; set; }
        public uint LocId { get; set; }
        public string ComPort { get; set; }
        public string Manufacturer { get; set; }
        public bool IsPlugged { get; internal set; }

        // Line settings as the program last set them.
        public uint BaudRate { get; internal set; }
        public byte Latency { get; internal set; }
        public FTDI.FT_DATA_BITS DataBits { get; internal set; }
        public FTDI.FT_STOP_BITS StopBits { get; internal set; }
        public FTDI.FT_PARITY Parity { get; internal set; }

        internal EventWaitHandle DataEvent { get; set; }

        /// <summary>
        /// Raised with the text of every write the program makes to this cable.
        /// </summary>
        public event Action<string> Written;

        /// <summary>
        /// The unit sends text: it waits in the receive buffer and signals the data event.
        /// </summary>
        public void Send(string pText)
        {
            lock (_rxBuffer)
            {
                _rxBuffer.AddRange(Encoding.ASCII.GetBytes(pText));
            }
            EventWaitHandle dataEvent = DataEvent;
            if (dataEvent != null)
            {
                dataEvent.Set();
            }
        }

        public void Unplug()
        {
            lock (FTDI.Cables)
            {
                FTDI.Cables.Remove(this);
            }
            IsPlugged = false;
        }

        internal void Write(byte[] pData, int pLength)
        {
            Action<string> handler = Written;
            if (handler != null)
            {
                handler(Encoding.ASCII.GetString(pData, 0, pLength));
            }
        }

        internal uint BytesAvailable()
        {
            lock (_rxBuffer)
            {
                return (uint)_rxBuffer.Count;
            }
        }

        internal uint Read(byte[] pBuffer, uint pCount)
        {
            lock (_rxBuffer)
            {
                int count = Math.Min((int)pCount, Math.Min(pBuffer.Length, _rxBuffer.Count));
                _rxBuffer.CopyTo(0, pBuffer, 0, count);
                _rxBuffer.RemoveRange(0, count);
                return (uint)count;
            }
        }

        internal void Purge()
        {
            lock (_rxBuffer)
            {
                _rxBuffer.Clear();
            }
        }
    }

    /// <summary>
    /// One driver handle; it opens one cable at a time.
    /// </summary>
    public class FTDI
    {
        /// <summary>
        /// The cables plugged into this machine, in the order the driver lists them.
        /// </summary>
        public static readonly List<FtdiCable> Cables = new List<FtdiCable>();

        private FtdiCable _open;

        public static FtdiCable PlugIn(FtdiCable pCable)
        {
            lock (Cables)
            {
                Cables.Add(pCable);
            }
            pCable.IsPlugged = true;
            return pCable;
        }

        public enum FT_STATUS
        {
            FT_OK,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_IO_ERROR
        }

        public enum FT_DEVICE
        {
            FT_DEVICE_BM,
            FT_DEVICE_2232,
            FT_DEVICE_232R,
            FT_DEVICE_UNKNOWN
        }

        public enum FT_DATA_BITS
        {
            FT_BITS_7 = 7,
            FT_BITS_8 = 8
        }

        public enum FT_STOP_BITS
        {
            FT_STOP_BITS_1,
            FT_STOP_BITS_2
        }

        public enum FT_PARITY
        {
            FT_PARITY_NONE,
            FT_PARITY_ODD,
            FT_PARITY_EVEN
        }

        public enum FT_PURGE
        {
            FT_PURGE_RX = 1,
            FT_PURGE_TX = 2
        }

        public class FT_DEVICE_INFO_NODE
        {
            public FT_DEVICE Type;
            public uint LocId;
            public string SerialNumber;
            public string Description;
        }

        public class FT232R_EEPROM_STRUCTURE
        {
            public string Manufacturer;
            public string Description;
        }

        public class FT_EXCEPTION : Exception
        {
            public FT_EXCEPTION(string message) : base(message)
            {
            }
        }

        public bool IsOpen
        {
            get { return _open != null; }
        }

        public FT_STATUS GetNumberOfDevices(ref uint pDeviceCount)
        {
            lock (Cables)
            {
                pDeviceCount = (uint)Cables.Count;
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] pDeviceList)
        {
            lock (Cables)
            {
                if (pDeviceList.Length < Cables.Count)
                {
                    throw new FT_EXCEPTION("The supplied array is not large enough to contain the device info list.");
                }
                for (int i = 0; i < Cables.Count; i++)
                {
                    FtdiCable cable = Cables[i];
                    pDeviceList[i] = new FT_DEVICE_INFO_NODE
                    {
                        Type = cable.Type,
                        LocId = cable.LocId,
                        SerialNumber = cable.SerialNumber,
                        Description = cable.Description
                    };
                }
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenBySerialNumber(string pSerialNumber)
        {
            lock (Cables)
            {
                FtdiCable cable = Cables.FirstOrDefault(c => c.SerialNumber == pSerialNumber);
                if (cable == null)
                {
                    return FT_STATUS.FT_DEVICE_NOT_FOUND;
                }
                _open = cable;
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            FtdiCable cable = _open;
            if (cable == null)
            {
                return FT_STATUS.FT_INVALID_HANDLE;
            }
            cable.DataEvent = null;
            _open = null;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// The status an operation on this handle answers, and the cable it works on.
        /// </summary>
        private FT_STATUS Check(out FtdiCable pCable)
        {
            pCable = _open;
            if (pCable == null)
            {
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }
            return pCable.IsPlugged ? FT_STATUS.FT_OK : FT_STATUS.FT_IO_ERROR;
        }

        private FT_STATUS Check()
        {
            FtdiCable cable;
            return Check(out cable);
        }

        public FT_STATUS GetCOMPort(out string pComPortName)
        {
            FtdiCable cable;
            FT_STATUS status = Check(out cable);
            pComPortName = status == FT_STATUS.FT_OK ? cable.ComPort : null;
            return status;
        }

        public FT_STATUS SetBaudRate(uint pBaudRate)
        {
            FtdiCable cable;
            FT_STATUS status = Check(out cable);
            if (status == FT_STATUS.FT_OK)
            {
                cable.BaudRate = pBaudRate;
            }
            return status;
        }

        public FT_STATUS SetDataCharacteristics(FT_DATA_BITS pDataBits, FT_STOP_BITS pStopBits, FT_PARITY pParity)
        {
            FtdiCable cable;
            FT_STATUS status = Check(out cable);
            if (status == FT_STATUS.FT_OK)
            {
                cable.DataBits = pDataBits;
                cable.StopBits = pStopBits;
                cable.Parity = pParity;
            }
            return status;
        }

        /// <summary>
        /// The timeouts are ignored here and only the handle status comes back, whereas the driver
        /// applies them to Read and Write.
        /// </summary>
        public FT_STATUS SetTimeouts(uint pReadTimeout, uint pWriteTimeout)
        {
            return Check();
        }

        public FT_STATUS SetResetPipeRetryCount(uint pResetPipeRetryCount)
        {
            return Check();
        }

        public FT_STATUS SetLatency(byte pLatency)
        {
            FtdiCable cable;
            FT_STATUS status = Check(out cable);
            if (status == FT_STATUS.FT_OK)
            {
                cable.Latency = pLatency;
            }
            return status;
        }

        /// <summary>
        /// DTR, and RTS below, are ignored here; the driver drives these modem control lines.
        /// </summary>
        public FT_STATUS SetDTR(bool pEnable)
        {
            return Check();
        }

        public FT_STATUS SetRTS(bool pEnable)
        {
            return Check();
        }

        /// <summary>
        /// The mask is ignored, so every Send signals the handle. The driver signals only for the
        /// events the mask selects.
        /// </summary>
        public FT_STATUS SetEventNotification(uint pEventMask, EventWaitHandle pEventHandle)
        {
            FtdiCable cable;
            FT_STATUS status = Check(out cable);
            if (status == FT_STATUS.FT_OK)
            {
                cable.DataEvent = pEventHandle;
            }
            return status;
        }

        /// <summary>
        /// Only a mask equal to FT_PURGE_RX clears anything here. A TX purge, or a mask holding
        /// both flags, leaves the buffer untouched, whereas the driver clears each queue the mask
        /// names.
        /// </summary>
        public FT_STATUS Purge(FT_PURGE pPurgeMask)
        {
            FtdiCable cable;
            FT_STATUS status = Check(out cable);
            if (status == FT_STATUS.FT_OK && pPurgeMask == FT_PURGE.FT_PURGE_RX)
            {
                cable.Purge();
            }
            return status;
        }

        /// <summary>
        /// No bytes go out on a wire. They go to the cable's Written handlers, and the full
        /// pNumBytesToWrite is reported as written.
        /// </summary>
        public FT_STATUS Write(byte[] pDataBuffer, int pNumBytesToWrite, ref uint pNumBytesWritten)
        {
            FtdiCable cable;
            FT_STATUS status = Check(out cable);
            if (status == FT_STATUS.FT_OK)
            {
                cable.Write(pDataBuffer, pNumBytesToWrite);
                pNumBytesWritten = (uint)pNumBytesToWrite;
            }
            return status;
        }

        public FT_STATUS GetRxBytesAvailable(ref uint pRxQueue)
        {
            FtdiCable cable;
            FT_STATUS status = Check(out cable);
            if (status == FT_STATUS.FT_OK)
            {
                pRxQueue = cable.BytesAvailable();
            }
            return status;
        }

        /// <summary>
        /// Returns at once with whatever is buffered, up to pNumBytesToRead and possibly zero. The
        /// driver waits for the full count until its read timeout runs out.
        /// </summary>
        public FT_STATUS Read(byte[] pDataBuffer, uint pNumBytesToRead, ref uint pNumBytesRead)
        {
            FtdiCable cable;
            FT_STATUS status = Check(out cable);
            if (status == FT_STATUS.FT_OK)
            {
                pNumBytesRead = cable.Read(pDataBuffer, pNumBytesToRead);
            }
            return status;
        }

        /// <summary>
        /// ResetPort, ResetDevice and CyclePort only report the handle status here and change
        /// nothing. The driver resets the port or device, or re-enumerates it.
        /// </summary>
        public FT_STATUS ResetPort()
        {
            return Check();
        }

        public FT_STATUS ResetDevice()
        {
            return Check();
        }

        public FT_STATUS CyclePort()
        {
            return Check();
        }

        public FT_STATUS ReadFT232REEPROM(FT232R_EEPROM_STRUCTURE pEEPROM)
        {
            FtdiCable cable;
            FT_STATUS status = Check(out cable);
            if (status == FT_STATUS.FT_OK)
            {
                pEEPROM.Manufacturer = cable.Manufacturer;
                pEEPROM.Description = cable.Description;
            }
            return status;
        }

        public FT_STATUS WriteFT232REEPROM(FT232R_EEPROM_STRUCTURE pEEPROM)
        {
            FtdiCable cable;
            FT_STATUS status = Check(out cable);
            if (status == FT_STATUS.FT_OK)
            {
                cable.Manufacturer = pEEPROM.Manufacturer;
                cable.Description = pEEPROM.Description;
            }
            return status;
        }
    }
}
