/*
 * Wraps one FTDI driver device-info record as a Device and copies its description, serial number,
 * type name and location id into the base properties when it is built. Equality and hashing look
 * only at location id and serial number. Two wrappers made from separate driver enumerations of
 * the same device therefore compare equal.
 */
using System;
using _zenteRo;
using FTD2XX_NET;
using FTDI = FTD2XX_NET.FTDI;

namespace _123FTDIConnection
{
    public class FtdiDevice : Device
    {
        private FTDI.FT_DEVICE_INFO_NODE mFTDIDevice;
        public FtdiDevice(DeviceConnection connection, FTDI.FT_DEVICE_INFO_NODE pDevice)
            : base(connection)
        {
            Source = DeviceSource.Ftdi;
            mFTDIDevice = pDevice;
            Description = pDevice.Description;
            SerialNumber = pDevice.SerialNumber;
            // Stores the enum name as a string, which FtdiDeviceConnection compares against
            // ToString of the same enum values to filter device types.
            Type = pDevice.Type.ToString();
            // The driver's unsigned location id is cast to int, so in the default unchecked
            // context a value above int.MaxValue wraps to a negative number.
            LocationId = (int)pDevice.LocId;
        }

        public static bool operator ==(FtdiDevice a, FtdiDevice b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return false;
            return a.LocationId == b.LocationId && a.SerialNumber == b.SerialNumber;
        }

        public static bool operator !=(FtdiDevice a, FtdiDevice b)
        {
            return !(a == b);
        }

        public bool Equals(FtdiDevice other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // The same as ==, so a device wrapped again from a new device list equals the one
            // already known.
            return this == other;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type match means an instance of a derived class never equals an
            // FtdiDevice.
            if (obj.GetType() != typeof(FtdiDevice)) return false;
            return Equals((FtdiDevice)obj);
        }

        public override int GetHashCode()
        {
            // Hashes what Equals and == compare.
            return LocationId ^ (SerialNumber != null ? SerialNumber.GetHashCode() : 0);
        }
    }
}
