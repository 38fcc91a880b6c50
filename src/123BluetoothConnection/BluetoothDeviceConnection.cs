/*
 * Finds Bluetooth units and runs one serial (SPP) link to one of them at a time. A 400 ms timer
 * does the discovery under Lock. As master it runs an inquiry each tick, adding units that newly
 * appear and dropping ones that are gone. As slave it accepts links that units open towards this
 * side and lists their senders. StartDiscovering must run first because it creates Lock, the
 * listener and the timer. Connect takes a link, pauses discovery through DoUpdateDevices and
 * starts a BackgroundWorker that runs ReadData on the link's stream; Disconnect closes the link
 * and lets discovery resume.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using _zenteRo;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;

namespace _123BluetoothConnection
{
    /// <summary>
    /// Lists Bluetooth units and drives one serial (SPP) link with a background reader. As master
    /// this side polls the radio and opens the link; as slave it waits for a unit to open one.
    /// </summary>
    public class BluetoothDeviceConnection : DeviceConnection
    {
        public override void StartDiscovering()
        {
            // Lock and the listener are created here, so Connect and UpdateDevices need this
            // called first.
            Lock = new object();
            // Only a slave listens for incoming serial-port links; a master leaves Listener null,
            // which is fine because AcceptOfferedLinks only runs when IsMaster is false.
            if (!IsMaster)
            {
                Listener = new BluetoothListener(BluetoothService.SerialPort);
                Listener.Start();
            }

            DeviceUpdateTimer = new System.Timers.Timer();
            // Units in range, or links opened towards this side, are looked for every 400 ms.
            DeviceUpdateTimer.Interval = 400;
            DeviceUpdateTimer.Elapsed += UpdateDevices;
            DeviceUpdateTimer.Start();

            // Connect clears this flag and Disconnect sets it again, so discovery pauses while a
            // link is open although the timer keeps ticking.
            DoUpdateDevices = true;

            InvokeDebugMessageEvent("BluetoothConnection: StartDiscovering");
        }

        /// <summary>
        /// When set, the first data read after a link opens is dropped.
        /// </summary>
        public bool FilterFirstData { get; set; }

        private BluetoothListener Listener { get; set; }
        /// <summary>
        /// Set only after a link opened without error; Disconnect closes it without a null check,
        /// so it must not be called with ConnectedDevice set and Link null.
        /// </summary>
        private BluetoothClient Link { get; set; }
        /// <summary>
        /// Besides carrying the data, this reference tells ReadData whether the stream it was given
        /// is still the current link.
        /// </summary>
        private Stream LinkStream { get; set; }
        /// <summary>
        /// Cleared by Disconnect; ReadData tests it before each blocking read and again right after
        /// one returns.
        /// </summary>
        private bool ReadFromDevice { get; set; }
        /// <summary>
        /// Copied from FilterFirstData on every Connect, so each new link drops its own first read;
        /// ReadData clears it after that read.
        /// </summary>
        private bool DropNextData { get; set; }
        /// <summary>
        /// Null while no reader runs; Connect starts a reader only when it is null, and Disconnect
        /// disposes it and sets it back to null.
        /// </summary>
        private BackgroundWorker mDataReceivedHandler;

        /// <summary>
        /// Links that units opened towards this side (slave), by unit address, until connected.
        /// </summary>
        private readonly Dictionary<string, BluetoothClient> mOfferedLinks = new Dictionary<string, BluetoothClient>();

        private System.Timers.Timer DeviceUpdateTimer { get; set; }

        /// <summary>
        /// UpdateDevices, Connect and Disconnect all take this lock, so a timer tick never scans or
        /// accepts while a link is being opened or closed.
        /// </summary>
        private object Lock { get; set; }

        public override void Reset()
        {
            if (ConnectedDevice != null)
            {
                Disconnect(ConnectedDevice);
            }

            // If enumerating Devices throws InvalidOperationException, the remaining unplugged
            // events are skipped, but the list is still cleared below.
            try
            {
                foreach (var dev in Devices)
                {
                    InvokeDeviceUnpluggedEvent(dev);
                }
            }
            catch (InvalidOperationException ex)
            {
                InvokeDebugMessageEvent("Cross thread access to device list: " + ex.Message);
            }
            Devices.Clear();

            // Runs after the link is closed and the list emptied, so no later tick can list units
            // again until StartDiscovering is called.
            StopDiscovering();
        }

        public override void StopDiscovering()
        {
            DoUpdateDevices = false;
            if (DeviceUpdateTimer != null)
            {
                DeviceUpdateTimer.Stop();
                DeviceUpdateTimer.Elapsed -= UpdateDevices;
                // Close disposes the timer, and StartDiscovering creates a new one, so discovery
                // can be started again after a stop.
                DeviceUpdateTimer.Close();
            }
            if (Listener != null)
            {
                Listener.Stop();
            }
            InvokeDebugMessageEvent("BluetoothConnection: StopDiscovering");
        }

        /// <summary>
        /// Each tick runs on a thread-pool thread, and a new tick fires even while the previous one
        /// is still busy. The lock makes such ticks wait their turn, because an inquiry in
        /// UpdateUnitsInRange can outlast the 400 ms interval.
        /// </summary>
        private void UpdateDevices(object pSender, ElapsedEventArgs e)
        {
            if (DoUpdateDevices)
            {
                lock (Lock)
                {
                    if (IsMaster)
                    {
                        UpdateUnitsInRange();
                    }
                    else
                    {
                        AcceptOfferedLinks();
                    }
                }
            }
        }

        private void UpdateUnitsInRange()
        {
            // A fresh client runs one inquiry per tick and returns the units it found during that
            // inquiry.
            BluetoothDeviceInfo[] inRange = new BluetoothClient().DiscoverDevices();

            // Units are matched by SerialNumber, which holds the address text. Example: if A and B
            // are listed and the inquiry finds B and C, then A is removed and reported unplugged,
            // and C is added below.
            var toRemove = Devices.Where(dev => inRange.All(unit => unit.DeviceAddress.ToString() != dev.SerialNumber)).ToList();
            foreach (var rm in toRemove)
            {
                InvokeDebugMessageEvent("BluetoothConnection.UpdateDevices: Removing device: " + rm.Description);
                Devices.Remove(rm);
                InvokeDeviceUnpluggedEvent(rm);
            }

            foreach (BluetoothDeviceInfo unit in inRange)
            {
                if (!DeviceListed(unit.DeviceAddress.ToString()))
                {
                    AddDevice(unit.DeviceName, unit.DeviceAddress);
                }
            }
        }

        private void AcceptOfferedLinks()
        {
            // Pending is polled so that the accept never blocks the timer thread; every link
            // waiting at this tick is taken before the method returns.
            while (Listener.Pending())
            {
                BluetoothClient client = Listener.AcceptBluetoothClient();
                string address = client.RemoteEndPoint.Address.ToString();
                // Only the newest link per address is kept for Connect, and the unit is listed
                // once however many links it opens.
                mOfferedLinks[address] = client;
                if (!DeviceListed(address))
                {
                    AddDevice(client.RemoteMachineName, client.RemoteEndPoint.Address);
                }
            }
        }

        /// <summary>
        /// SerialNumber stores the address text, which Connect parses back and the master scan
        /// compares against.
        /// </summary>
        private void AddDevice(string pName, BluetoothAddress pAddress)
        {
            var dev = new Device(this)
            {
                Description = pName,
                SerialNumber = pAddress.ToString(),
                Source = DeviceSource.Bluetooth
            };
            Devices.Add(dev);
            InvokeDebugMessageEvent("BluetoothConnection.UpdateDevices: Device discovered: " + pName + " address " + pAddress);
            InvokeDeviceDiscoveredEvent(dev);
        }

        /// <summary>
        /// Opens the serial link (master) or takes the one the unit opened (slave). Baud rate and
        /// latency mean nothing on a Bluetooth link.
        /// </summary>
        public override void Connect(Device pDevice, int pBaudRate, byte pLatency, bool pStartReading)
        {
            // Holding the lock keeps a timer tick from touching mOfferedLinks or Devices while the
            // link is taken.
            lock (Lock)
            {
                InvokeDebugMessageEvent("Connecting to device : " + pDevice.Description + " address: " + pDevice.SerialNumber);
                try
                {
                    BluetoothClient client;
                    if (IsMaster)
                    {
                        client = new BluetoothClient();
                        client.Connect(BluetoothAddress.Parse(pDevice.SerialNumber), BluetoothService.SerialPort);
                    }
                    else if (!mOfferedLinks.TryGetValue(pDevice.SerialNumber, out client))
                    {
                        throw new IOException("No link offered by the device");
                    }
                    // In master mode nothing is ever stored in mOfferedLinks, so this removes
                    // nothing. In slave mode the link leaves the pool because this connection now
                    // holds it.
                    mOfferedLinks.Remove(pDevice.SerialNumber);
                    LinkStream = client.GetStream();
                    Link = client;
                }
                catch (Exception ex) when (ex is SocketException || ex is IOException)
                {
                    InvokeDebugMessageEvent("Failed to open link: " + ex.Message);
                    InvokeDeviceErrorEvent(pDevice, "Failed to open link: " + ex.Message);
                    return;
                }

                ConnectedDevice = pDevice;
                ReadFromDevice = true;
                DropNextData = FilterFirstData;
                // Set after the link is open, so a failed attempt leaves discovery running.
                DoUpdateDevices = false;

                if (pStartReading)
                {
                    // Disconnect sets the handler back to null, so a new reader starts for each
                    // link that follows a disconnect.
                    if (mDataReceivedHandler == null)
                    {
                        mDataReceivedHandler = new BackgroundWorker();
                        mDataReceivedHandler.DoWork += ReadData;
                        // Passing the stream as the argument lets the reader compare its own
                        // stream against LinkStream later.
                        mDataReceivedHandler.RunWorkerAsync(LinkStream);
                    }
                    else
                    {
                        InvokeDebugMessageEvent("mDataReceivedHandler not yet null!");
                    }
                }

                InvokeDeviceConnectedEvent(pDevice);
                InvokeReadyToReceiveDataEvent(pDevice);
            }
        }

        /// <summary>
        /// Closing the link ends the reader's wait, and the reader then leaves its loop.
        /// </summary>
        public override void Disconnect(Device pDevice)
        {
            // This check is made outside the lock because ReadData calls Disconnect from the
            // worker thread when the link drops. pDevice is used only for the message and the
            // event: whatever link is open gets closed.
            if (ConnectedDevice != null)
            {
                lock (Lock)
                {
                    ReadFromDevice = false;
                    if (mDataReceivedHandler != null)
                    {
                        // Disposing the worker does not stop DoWork. The loop ends because
                        // ReadFromDevice is now false and closing the link ends its blocking Read.
                        mDataReceivedHandler.Dispose();
                        mDataReceivedHandler = null;
                    }
                    Link.Close();
                    // Write copies LinkStream into a local first, so after this line later writes
                    // report that there is no link.
                    LinkStream = null;
                    InvokeDebugMessageEvent("BluetoothConnection.Disconnect: Disconnecting device: " + pDevice.Description);
                    InvokeDeviceDisconnectedEvent(pDevice);
                    ConnectedDevice = null;
                    DoUpdateDevices = true;
                }
            }
        }

        /// <summary>
        /// Example: "AT" takes two writes and about 40 ms of pauses.
        /// </summary>
        public override bool WriteMultiChar(string pData)
        {
            // One character at a time with a 20 ms pause after each, as the unit expects.
            return WriteMultiChar(pData, 20);
        }

        /// <summary>
        /// The result is that of the last character only. Example: a failed 'a' followed by a good
        /// 'b' gives true, and an empty string gives false without writing anything.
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

        public override bool Write(string pData)
        {
            // Copied to a local so the check and the write use the same stream. If Disconnect
            // closes it in between, the write throws and ends up in the catch.
            Stream stream = LinkStream;
            if (stream == null)
            {
                InvokeDebugMessageEvent("Bluetooth Write ERROR: no link");
                return false;
            }
            // Characters outside ASCII are sent as '?' by this encoding.
            var inputBytes = System.Text.Encoding.ASCII.GetBytes(pData);
            try
            {
                stream.Write(inputBytes, 0, inputBytes.Length);
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
                InvokeDebugMessageEvent("Bluetooth Write ERROR: " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Background loop: waits for data on the link and raises it as characters. A read error,
        /// or the far end closing the link, counts as a lost device.
        /// </summary>
        private void ReadData(object pSender, DoWorkEventArgs pEventArgs)
        {
            var stream = (Stream)pEventArgs.Argument;
            // Each read takes at most 256 bytes, so a longer burst reaches listeners as several
            // events.
            byte[] dataBuffer = new byte[256];
            while (ReadFromDevice)
            {
                int numBytesRead;
                try
                {
                    // Blocks until data arrives, the far end closes the link (0 bytes) or
                    // Disconnect closes it.
                    numBytesRead = stream.Read(dataBuffer, 0, dataBuffer.Length);
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                {
                    InvokeDebugMessageEvent("BluetoothConnection: read error: " + ex.Message);
                    // A read error is treated like a zero-length read, which counts as a lost link
                    // below unless Disconnect caused it.
                    numBytesRead = 0;
                }
                // A link closed by Disconnect, or replaced by a newer one, ends this reader.
                if (!ReadFromDevice || stream != LinkStream)
                {
                    break;
                }

                if (numBytesRead == 0)
                {
                    InvokeDebugMessageEvent("BluetoothConnection: link lost: " + ConnectedDevice.Description);
                    var lLostConnection = ConnectedDevice;
                    // Removed from Devices so the unit is listed anew when it is found again.
                    Devices.Remove(ConnectedDevice);
                    // This runs on the worker thread and disposes the worker that calls it; the
                    // break below still ends the loop. Listeners see the disconnected event first
                    // and then the unplugged one.
                    Disconnect(ConnectedDevice);

                    InvokeDeviceUnpluggedEvent(lLostConnection);
                    break;
                }

                if (DropNextData)
                {
                    DropNextData = false;
                    InvokeDebugMessageEvent("BluetoothConnection: first data dropped");
                    continue;
                }

                // Each byte becomes one char, and bytes above 127 become '?'.
                char[] chars = System.Text.Encoding.ASCII.GetChars(dataBuffer, 0, numBytesRead);
                InvokeCharacterReceivedEvent(ParseData(chars));
            }
        }
    }
}
