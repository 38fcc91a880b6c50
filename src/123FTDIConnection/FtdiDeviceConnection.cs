/*
 * Polls the FTDI driver on a 400 ms timer and keeps the inherited Devices list in step with it,
 * adding 232R, BM and 2232 devices by serial number, removing those that vanish and raising
 * discovered or unplugged events. Connect opens one listed device through the single shared FTDI
 * object, configures it, pauses polling and can start a background reader that raises received
 * text. Disconnect, Reset and the EEPROM and cycle methods close that same object.
 * StartDiscovering has to run first because it creates the Lock that polling, connecting,
 * disconnecting and EEPROM work serialize on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Timers;
using _zenteRo;
using FTD2XX_NET;
using FTDI = FTD2XX_NET.FTDI;

namespace _123FTDIConnection
{
    public class FtdiDeviceConnection : DeviceConnection
    {
        /// <summary>
        /// Later calls create a new Lock object and a new timer, but the driver object is created
        /// only once and kept.
        /// </summary>
        public override void StartDiscovering()
        {
            Status = FTDI.FT_STATUS.FT_OK;
            Lock = new object();
            if (Ftdi == null)
            {
                Ftdi = new FTDI();
            }

            DeviceUpdateTimer = new System.Timers.Timer();
            // Elapsed runs on thread-pool threads, so ticks can overlap with each other and with
            // the reader; Lock serializes the scans.
            DeviceUpdateTimer.Interval = 400;
            DeviceUpdateTimer.Elapsed += UpdateDevices;
            DeviceUpdateTimer.Start();

            // This is set after the timer starts, so a tick that fires before this line does no
            // scanning.
            DoUpdateDevices = true;

            InvokeDebugMessageEvent("DeviceConnection: StartDiscovering");
        }

        /// <summary>
        /// The single driver object that every connect, read, write and EEPROM call goes through,
        /// whichever device it opens.
        /// </summary>
        private FTDI Ftdi { get; set; }
        private FTDI.FT_STATUS Status { get; set; }
        /// <summary>
        /// Counts reader passes while interference simulation is on, and is reset when the flag is
        /// set and after each faked loss.
        /// </summary>
        private int ErrorCounter { get; set; }
        /// <summary>
        /// A one-shot flag that makes the next timer tick skip its scan and clear itself.
        /// </summary>
        private bool UpdateDevicesChanged { get; set; }
        private bool ReadFromDevice { get; set; }
        /// <summary>
        /// An auto-reset event that the driver signals when data arrives; Connect swaps in a fresh
        /// one for each reading session, and ReadData reads this field on every pass.
        /// </summary>
        private System.Threading.EventWaitHandle mDataReceivedEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
        /// <summary>
        /// The current reader worker. ReadData compares its own sender with this field on each pass
        /// to decide whether it is still the active reader.
        /// </summary>
        private BackgroundWorker mDataReceivedHandler;

        #region Timers
        private System.Timers.Timer DeviceUpdateTimer { get; set; }
        private System.Timers.Timer mDeviceInterferenceTimer;

        private object Lock { get; set; }

        #endregion

        /// <summary>
        /// When set, the reader counts polls and fakes a lost connection once the count passes
        /// mNrPollsBeforeError.
        /// </summary>
        private bool mSimulateDeviceInterference = false;
        /// <summary>
        /// The counter is checked with &gt; after it is incremented, so the fake loss happens on
        /// pass 1001; each pass waits at most 100 ms, which puts it at about 100 s or less.
        /// </summary>
        private const int mNrPollsBeforeError = 1000;

        public override bool SimulateDeviceInterference
        {
            get
            {
                return mSimulateDeviceInterference;
            }
            set
            {
                // Setting either value restarts the count, so the threshold is always counted from
                // the moment the flag changes.
                ErrorCounter = 0;
                mSimulateDeviceInterference = value;
            }
        }

        /// <summary>
        /// Disconnects first so the reader stops and the handle closes, then raises unplugged for
        /// every listed device, clears the list and stops scanning; StartDiscovering is needed to
        /// scan again.
        /// </summary>
        public override void Reset()
        {
            if (ConnectedDevice != null)
            {
                Disconnect(ConnectedDevice);
            }

            try
            {
                foreach (var dev in Devices)
                {
                    InvokeDeviceUnpluggedEvent(dev);
                }
            }
            catch (InvalidOperationException ex)
            {
                // If the timer thread changes the list during enumeration, devices not yet reached
                // get no unplugged event, but the Clear below still empties the list.
                InvokeDebugMessageEvent("Cross thread access to device list: " + ex.Message);
            }
            Devices.Clear();

            StopDiscovering();
        }

        public override void StopDiscovering()
        {
            // Cleared before the timer stops, so a tick that starts after this returns without
            // scanning.
            DoUpdateDevices = false;
            if (DeviceUpdateTimer != null)
            {
                DeviceUpdateTimer.Stop();
                DeviceUpdateTimer.Elapsed -= UpdateDevices;
                // Close disposes the timer, and StartDiscovering builds a new one.
                DeviceUpdateTimer.Close();
            }
            InvokeDebugMessageEvent("DeviceConnection: StopDiscovering");
        }

        /// <summary>
        /// Each scan compares the driver's list with Devices, removing first and then adding. A
        /// device count of zero, a failed count, or an exception from the list call leaves Devices
        /// untouched until a later tick.
        /// </summary>
        private void UpdateDevices(object pSender, ElapsedEventArgs e)
        {
            if (DoUpdateDevices)
            {
                // After a Disconnect the first tick only clears the flag, so the next scan runs
                // one interval later, about 400 ms.
                if (UpdateDevicesChanged)
                {
                    UpdateDevicesChanged = false;
                    return;
                }
                // Connect, Disconnect and the EEPROM methods take the same lock, so a scan does
                // not query the driver while another thread is opening or closing it.
                lock (Lock)
                {
                    uint ftdiDeviceCount = 0;

                    // Determine the number of FTDI devices connected to the machine
                    Status = Ftdi.GetNumberOfDevices(ref ftdiDeviceCount);

                    // Check status
                    if ((ftdiDeviceCount > 0) && (Status == FTDI.FT_STATUS.FT_OK))
                    {
                        // Allocate storage for device info list
                        FTDI.FT_DEVICE_INFO_NODE[] ftdiDeviceList = new FTDI.FT_DEVICE_INFO_NODE[ftdiDeviceCount];

                        // Populate our device list
                        try
                        {
                            // If the driver throws here, the tick ends with no changes and the
                            // next tick tries again.
                            Status = Ftdi.GetDeviceList(ftdiDeviceList);
                        }
                        catch (FTD2XX_NET.FTDI.FT_EXCEPTION)
                        {
                            return;
                        }

                        if (Status == FTDI.FT_STATUS.FT_OK)
                        {
                            // Removals are collected first because Devices cannot be changed while
                            // it is being enumerated.
                            var toRemove = new List<Device>();
                            foreach (var dev in Devices)
                            {
                                // The 232R, BM and 2232 devices added below are checked for removal.
                                if (dev.Type == (FTDI.FT_DEVICE.FT_DEVICE_232R).ToString() || dev.Type == (FTDI.FT_DEVICE.FT_DEVICE_BM).ToString() || dev.Type == (FTDI.FT_DEVICE.FT_DEVICE_2232).ToString())
                                {
                                    if (!DeviceAvailable(dev.SerialNumber, ftdiDeviceList))
                                    {
                                        toRemove.Add(dev);
                                    }
                                }
                                else
                                {
                                    InvokeDebugMessageEvent("DeviceConnection.UpdateDevices: Existing device of type " + dev.Type);
                                }
                            }
                            foreach (var rm in toRemove)
                            {
                                InvokeDebugMessageEvent("DeviceConnection.UpdateDevices: Removing device: " + rm);
                                // The device is removed before the event is raised, so handlers
                                // already see the updated list.
                                Devices.Remove(rm);
                                InvokeDeviceUnpluggedEvent(rm);
                            }

                            // Iterate through list and display device infomation
                            foreach(FTDI.FT_DEVICE_INFO_NODE ftdiDevice in ftdiDeviceList)
                            {
                                // Slots the driver left unfilled are null and are skipped.
                                if (ftdiDevice != null)
                                {
                                    if (ftdiDevice.Type == FTDI.FT_DEVICE.FT_DEVICE_232R ||
                                        ftdiDevice.Type == FTDI.FT_DEVICE.FT_DEVICE_BM ||
                                        ftdiDevice.Type == FTDI.FT_DEVICE.FT_DEVICE_2232)
                                    {
                                        // A device is wrapped and added only when DeviceListed
                                        // reports its serial number as absent, so later ticks do
                                        // not rediscover it.
                                        if (!DeviceListed(ftdiDevice.SerialNumber))
                                        {
                                            var dev = new FtdiDevice(this, ftdiDevice);
                                            Devices.Add(dev);
                                            string message = "DeviceConnection.UpdateDevices: Device discovered: "
                                                    + ftdiDevice.Description
                                                    + " loc " + ftdiDevice.LocId
                                                    + " serial " + ftdiDevice.SerialNumber;
                                            InvokeDebugMessageEvent(message);
                                            InvokeDeviceDiscoveredEvent(dev);
                                        }
                                    }
                                    else
                                    {
                                        InvokeDebugMessageEvent("DeviceConnection.UpdateDevices: Found device of type " + ftdiDevice.Type);
                                    }
                                }

                            }
                        }
                        else
                        {
                            // ConnectedDevice is null here whenever nothing is connected.
                            InvokeDeviceErrorEvent(ConnectedDevice, "DeviceConnection.UpdateDevices: Failed to get device list: " + Status);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each configuration step after a successful open reports its own failure but does not
        /// stop the others, so connected and ready events are raised even when some settings
        /// failed. Port settings are fixed at 8 data bits, 1 stop bit and no parity.
        /// </summary>
        public override void Connect(Device pDevice, int pBaudRate, byte pLatency, bool pStartReading)
        {
            lock (Lock)
            {
                InvokeDebugMessageEvent("Connecting to device : " + pDevice.Description + " baudrate: " + pBaudRate);
                Status = Ftdi.OpenBySerialNumber(pDevice.SerialNumber);
                if (Status == FTDI.FT_STATUS.FT_OK)
                {
                    // Must be set before Purge, which does nothing while ConnectedDevice is null.
                    ConnectedDevice = pDevice;
                    string comPort;
                    Ftdi.GetCOMPort(out comPort);
                    Purge();

                    Status = Ftdi.SetBaudRate((uint)pBaudRate);
                    if (Status != FTDI.FT_STATUS.FT_OK)
                    {
                        InvokeDebugMessageEvent("Failed to set baud rate: " + Status);
                        InvokeDeviceErrorEvent(pDevice, "Failed to set baud rate: " + Status);
                    }

                    Status = Ftdi.SetDataCharacteristics(FTD2XX_NET.FTDI.FT_DATA_BITS.FT_BITS_8, FTD2XX_NET.FTDI.FT_STOP_BITS.FT_STOP_BITS_1, FTD2XX_NET.FTDI.FT_PARITY.FT_PARITY_NONE);
                    if (Status != FTDI.FT_STATUS.FT_OK)
                    {
                        InvokeDebugMessageEvent("Failed to set data characteristics: " + Status);
                        InvokeDeviceErrorEvent(pDevice, "Failed to set data characteristics: " + Status);
                    }

                    Status = Ftdi.SetTimeouts(0, 0);
                    if (Status != FTDI.FT_STATUS.FT_OK)
                    {
                        InvokeDebugMessageEvent("Failed to set send/receive timeouts: " + Status);
                        InvokeDeviceErrorEvent(pDevice, "Failed to set send/receive timeouts: " + Status);
                    }

                    Status = Ftdi.SetResetPipeRetryCount(500);
                    if (Status != FTDI.FT_STATUS.FT_OK)
                    {
                        InvokeDebugMessageEvent("Failed to ResetPipeRetryCount: " + Status);
                        InvokeDeviceErrorEvent(pDevice, "Failed to ResetPipeRetryCount: " + Status);
                    }

                    Status = (Ftdi.SetLatency(pLatency));
                    if (Status != FTDI.FT_STATUS.FT_OK)
                    {
                        InvokeDebugMessageEvent("Failed to set Latency: " + Status);
                        InvokeDeviceErrorEvent(pDevice, "Failed to set Latency: " + Status);
                    }

                    // HardwareControl comes from the base class; when it is set, both the DTR and
                    // RTS lines are raised.
                    if (HardwareControl)
                    {
                        Ftdi.SetDTR(true);
                        Ftdi.SetRTS(true);
                    }

                    ReadFromDevice = true;
                    // Scanning pauses while connected, and Disconnect turns it back on.
                    DoUpdateDevices = false;

                    if (pStartReading)
                    {
                        // A fresh event means a signal left over from an earlier session cannot
                        // wake the new reader early.
                        mDataReceivedEvent = new AutoResetEvent(false);
                        uint flags = 1; // Event on Data
                        Status = Ftdi.SetEventNotification(flags, mDataReceivedEvent);
                        if (Status != FTDI.FT_STATUS.FT_OK)
                        {
                            InvokeDebugMessageEvent("Failed to set event notification: " + Status);
                            InvokeDeviceErrorEvent(pDevice, "Failed to set event notification: " + Status);
                        }

                        // While an older worker is still set, no second reader starts; the older
                        // one keeps looping and waits on the new event, because it reads the field
                        // on every pass.
                        if (mDataReceivedHandler == null)
                        {
                            mDataReceivedHandler = new BackgroundWorker();
                            mDataReceivedHandler.DoWork += ReadData;
                            mDataReceivedHandler.RunWorkerAsync();
                        }
                        else
                        {
                            InvokeDebugMessageEvent("mDataReceivedHandler not yet null!");
                        }
                    }
                    
                    InvokeDeviceConnectedEvent(pDevice);
                    InvokeReadyToReceiveDataEvent(pDevice);
                }
                else
                {
                    // On a failed open, ConnectedDevice keeps whatever value it had before.
                    InvokeDebugMessageEvent("Failed to open device: " + Status);
                    InvokeDeviceErrorEvent(pDevice, "Failed to open device: " + Status);
                }
            }
        }

        private void mLineStatusErrorHandler_DoWork(object sender, DoWorkEventArgs e)
        {
        }

        /// <summary>
        /// Clearing ReadFromDevice and the worker makes the reader loop leave on its next wake,
        /// within about 100 ms, even when a new connection has started its own reader by then.
        /// </summary>
        public override void Disconnect(Device pDevice)
        {
            // Does nothing while nothing is connected, and otherwise closes the open handle
            // without checking pDevice against ConnectedDevice. Because the C# lock is reentrant,
            // the EEPROM methods and Reset can call this while they already hold Lock.
            if (ConnectedDevice != null)
            {
                lock (Lock)
                {
                    ReadFromDevice = false;
                    if (mDataReceivedHandler != null)
                    {
                        // Dispose does not stop a running DoWork; the loop ends because of the
                        // flag and the null reference.
                        mDataReceivedHandler.Dispose();
                        mDataReceivedHandler = null;
                    }
                    Ftdi.Close();
                    InvokeDebugMessageEvent("DeviceConnection.Disconnect: Disconnecting device: " + pDevice.Description);
                    InvokeDeviceDisconnectedEvent(pDevice);
                    ConnectedDevice = null;
                    // Scanning resumes, but the first tick afterwards is skipped.
                    UpdateDevicesChanged = true;
                    DoUpdateDevices = true;
                }
            }
        }

        public override bool WriteMultiChar(string pData)
        {
            // Uses a default pause of 20 ms after each character.
            return WriteMultiChar(pData, 20);
        }

        /// <summary>
        /// Sends one character per Write call and sleeps after each, so 5 characters take at least
        /// 100 ms. The result reflects only the last character's write, and an empty string returns
        /// false without writing anything.
        /// </summary>
        public override bool WriteMultiChar(string pData, int pWaitMillis)
        {
            bool result = false;
            foreach (char c in pData)
            {
                result = Write((c).ToString());
                Thread.Sleep(pWaitMillis);
            }
            return result;
        }

        /// <summary>
        /// Runs without Lock. ASCII encoding turns characters above 127 into '?', which keeps the
        /// byte count equal to pData.Length for the check below.
        /// </summary>
        public override bool Write(string pData)
        {
            UInt32 numBytesWritten = 0;

            // Write the data to the device
            var inputBytes = System.Text.Encoding.ASCII.GetBytes(pData);
            Status = Ftdi.Write(inputBytes, inputBytes.Length, ref numBytesWritten);
            // On a driver error it resets the port and the device, raises disconnected and cycles
            // the port, but leaves ConnectedDevice, the reader and the Devices list as they are.
            if (Status != FTDI.FT_STATUS.FT_OK)
            {
                InvokeDebugMessageEvent("FTDI Write Status ERROR: " + Status);
                Ftdi.ResetPort();
                Ftdi.ResetDevice();
                InvokeDeviceDisconnectedEvent(ConnectedDevice);
                Ftdi.CyclePort();
                return false;
            }
            // A partial write returns false and nothing is retried.
            if (numBytesWritten < pData.Length)
            {
                InvokeDebugMessageEvent("FTDI Write Length ERROR: " + Status + " length " + pData.Length + " written " + numBytesWritten);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Background loop: wakes on the driver's data event or every 100 ms, reads whatever is
        /// buffered and raises it as characters. It runs while it is the connection's current
        /// worker.
        /// </summary>
        private void ReadData(object pSender, DoWorkEventArgs pEventArgs)
        {
            uint numBytesRead = 0;
            while (ReadFromDevice && pSender == mDataReceivedHandler)
            {
                mDataReceivedEvent.WaitOne(100, false);
                // Checked again after the wait because Disconnect may have run while the loop was
                // waiting.
                if (!ReadFromDevice || pSender != mDataReceivedHandler)
                {
                    break;
                }

                if (SimulateDeviceInterference)
                {
                    ErrorCounter++;
                }
                
                // Get the number of bytes in the FTDI receive buffer
                Status = Ftdi.GetRxBytesAvailable(ref numBytesRead);

                // Failure statuses other than FT_IO_ERROR do not end the pass; it goes on to the
                // byte-count check below.
                if ((SimulateDeviceInterference && ErrorCounter > mNrPollsBeforeError) || Status != FTDI.FT_STATUS.FT_OK)
                {
                    if ((SimulateDeviceInterference && ErrorCounter > mNrPollsBeforeError) ||  (Status == FTDI.FT_STATUS.FT_IO_ERROR))
                    {
                        // In the event that an error occurs, simulate the disconnection of the device
                        ErrorCounter = 0;
                        var lLostConnection = ConnectedDevice;
                        // Another thread has disconnected in the meantime: nothing is left to lose.
                        if (lLostConnection == null)
                        {
                            break;
                        }
                        InvokeDebugMessageEvent("DeviceConnection: FT_IO_ERROR: " + lLostConnection.Description);
                        // Taken out of Devices before Disconnect, so the unplugged event below
                        // fires for a device already gone from the list.
                        Devices.Remove(lLostConnection);
                        Disconnect(lLostConnection);

                        InvokeDeviceUnpluggedEvent(lLostConnection);
                        DoUpdateDevices = true;
                        UpdateDevicesChanged = true;
                        // Disconnect has just set ReadFromDevice to false and the worker field to
                        // null, so continue ends the loop and the cleanup after it is skipped.
                        continue;
                    }
                }


                // Check if bytes returned from device
                if (numBytesRead > 0)
                {
                    // Declare buffer to hold data from read
                    byte[] dataBuffer = new byte[numBytesRead];
                    
                    // Receives how many bytes the driver actually copied, which can be fewer than
                    // requested.
                    UInt32 numBytes = 0;

                    // Read from FTDI receive buffer
                    Status = Ftdi.Read(dataBuffer, numBytesRead, ref numBytes);

                    // Only the bytes read count. Bytes above 127 decode as '?'.
                    char[] chars = System.Text.Encoding.ASCII.GetChars(dataBuffer, 0, (int)numBytes);
                    string lData = ParseData(chars);
                    
                    InvokeCharacterReceivedEvent(lData);
                }
            }
            if (pSender == mDataReceivedHandler)
            {
                mDataReceivedHandler.Dispose();
                mDataReceivedHandler = null;
                // Also disposes its own worker on exit, so Disconnect and this path may both try;
                // whichever runs second sees null. A newer reader's worker is left alone.
                pEventArgs.Cancel = true;
            }
        }

        /// <summary>
        /// Clears the receive buffer and then the transmit buffer of the open device, ignoring the
        /// returned statuses; it does nothing when nothing is connected.
        /// </summary>
        public override void Purge()
        {
            // Purge RX and TX buffers
            if (ConnectedDevice != null)
            {
                Ftdi.Purge(FTD2XX_NET.FTDI.FT_PURGE.FT_PURGE_RX);
                Ftdi.Purge(FTD2XX_NET.FTDI.FT_PURGE.FT_PURGE_TX);
            }
        }

        /// <summary>
        /// Writes through the currently open handle without taking Lock, and does nothing when
        /// nothing is connected.
        /// </summary>
        public void WriteEEPROM(FTDI.FT232R_EEPROM_STRUCTURE pEEPROM)
        {
            if (ConnectedDevice != null)
            {
                Status = Ftdi.WriteFT232REEPROM(pEEPROM);
                if (Status != FTDI.FT_STATUS.FT_OK)
                {
                    InvokeDebugMessageEvent("Failed to write EEPROM to device: " + Status);
                    InvokeDeviceErrorEvent(ConnectedDevice, "Failed to write EEPROM to device: " + Status);
                }
            }
        }

        /// <summary>
        /// Disconnects any open connection first, then opens by serial number; the handle is always
        /// closed on return, so a prior connection stays closed.
        /// </summary>
        public FTDI.FT232R_EEPROM_STRUCTURE ReadEEPROMDevice(Device pDevice)
        {
            // Returns null when the device is not listed, cannot be opened or its EEPROM read
            // fails. Contains uses FtdiDevice equality, so a wrapper with the same location id and
            // serial number counts as listed.
            lock (Lock)
            {
                if (ConnectedDevice != null)
                {
                    Disconnect(ConnectedDevice);
                }
                if (!Devices.Contains(pDevice))
                {
                    return null;
                }
                // An open handle at this point is only logged; the open below is attempted anyway.
                if (Ftdi.IsOpen)
                {
                    InvokeDebugMessageEvent("Opening EEPROM read while still open!!!!: ");
                }
                Status = Ftdi.OpenBySerialNumber(pDevice.SerialNumber);
                if (Status != FTDI.FT_STATUS.FT_OK)
                {
                    InvokeDebugMessageEvent("Failed to open device for EEPROM Read: " + Status);
                    Ftdi.Close();
                    return null;
                }

                var eeprom = new FTDI.FT232R_EEPROM_STRUCTURE();
                Status = (Ftdi.ReadFT232REEPROM(eeprom));
                if (Status != FTDI.FT_STATUS.FT_OK)
                {
                    Ftdi.Close();
                    InvokeDebugMessageEvent("Failed to read EEPROM: " + Status);
                    return null;
                }
                Ftdi.Close();
                return eeprom;
            }
        }

        /// <summary>
        /// Any open connection is closed even when the device turns out not to be a 232R and the
        /// method returns straight away. The device is not checked against Devices.
        /// </summary>
        public void WriteEEPROMDevice(Device pDevice, string pManufacturer, string pProductDescription)
        {
            lock (Lock)
            {
                if (ConnectedDevice != null)
                {
                    Disconnect(ConnectedDevice);
                }
                if (pDevice.Type != (FTDI.FT_DEVICE.FT_DEVICE_232R).ToString())
                {
                    return;
                }
                Status = Ftdi.OpenBySerialNumber(pDevice.SerialNumber);
                if (Status != FTDI.FT_STATUS.FT_OK)
                {
                    InvokeDebugMessageEvent("Failed to open device for write EEPROM: " + Status);
                    InvokeDeviceErrorEvent(pDevice, "Failed to open device for write EEPROM: " + Status);
                    Ftdi.Close();
                    return;
                }

                // The EEPROM is read first and only the manufacturer and description are replaced,
                // so every other field is written back with the value it already had.
                var eeprom = new FTDI.FT232R_EEPROM_STRUCTURE();
                Status = (Ftdi.ReadFT232REEPROM(eeprom));
                if (Status != FTDI.FT_STATUS.FT_OK)
                {
                    InvokeDebugMessageEvent("Failed to read EEPROM: " + Status);
                    InvokeDeviceErrorEvent(pDevice, "Failed to read EEPROM: " + Status);
                    Ftdi.Close();
                    return;
                }

                eeprom.Manufacturer = pManufacturer;
                eeprom.Description = pProductDescription;
                
                Status = (Ftdi.WriteFT232REEPROM(eeprom));
                if (Status != FTDI.FT_STATUS.FT_OK)
                {
                    InvokeDebugMessageEvent("Failed to write EEPROM: " + Status);
                    InvokeDeviceErrorEvent(pDevice, "Failed to write EEPROM: " + Status);
                    Ftdi.Close();
                    return;
                }
                InvokeDebugMessageEvent("DeviceConnection: Finished writing EEPROM of device " + pDevice.Description);

                Ftdi.Close();
            }
        }


        /// <summary>
        /// Runs without Lock and ignores the cycle status. The device leaves Devices without an
        /// unplugged event, so a later scan adds it again and raises discovered once the driver
        /// reports it.
        /// </summary>
        public override void CyclePort(Device pDevice)
        {
            // Cycles through the shared handle while it is still open; Disconnect then closes it.
            Status = Ftdi.CyclePort();
            Disconnect(pDevice);
            Devices.Remove(pDevice);
        }



        /// <summary>
        /// Walks the driver list in order. The first null entry returns false, an entry whose
        /// serial number matches returns true, and an unknown-type entry also returns true. For
        /// example, with [unknown, A] and serial B the result is true, and with [null, B] and
        /// serial B it is false; an empty list gives false.
        /// </summary>
        private static bool DeviceAvailable(string pSerialNumber, IEnumerable<FTDI.FT_DEVICE_INFO_NODE> pDevices)
        {
            foreach (FTDI.FT_DEVICE_INFO_NODE dev in pDevices)
            {
                if (dev == null)
                {
                    return false;
                }
                if (dev.SerialNumber == pSerialNumber)
                {
                    return true;
                }
                if (dev.Type == FTDI.FT_DEVICE.FT_DEVICE_UNKNOWN)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
