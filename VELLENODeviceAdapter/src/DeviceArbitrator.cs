using System;
using System.Collections.Generic;

namespace VELLENODeviceAdapter
{
    /// <summary>
    /// Hands out the adapter that claims a device (from its DEVINIT packet) or a stored file.
    /// </summary>
    public class DeviceArbitrator
    {
        private static IEnumerable<DeviceDataAdapter> Adapters()
        {
            yield return new LCSDataAdapter();
            yield return new DBMDataAdapter();
            yield return new DeviceSimDataAdapter();
        }

        /// <summary>
        /// The adapter whose IsThisDeviceType accepted the packet, or null.
        /// </summary>
        public DeviceDataAdapter GetDeviceClass(byte[] byDeviceInfoPacket)
        {
            foreach (DeviceDataAdapter adapter in Adapters())
            {
                if (adapter.IsThisDeviceType(byDeviceInfoPacket))
                {
                    return adapter;
                }
            }
            return null;
        }

        /// <summary>
        /// The adapter that claims the file, or null.
        /// </summary>
        public DeviceDataAdapter GetDeviceClass(string sFilePath)
        {
            foreach (DeviceDataAdapter adapter in Adapters())
            {
                try
                {
                    if (adapter.IsThisDeviceType(sFilePath))
                    {
                        return adapter;
                    }
                }
                catch (Exception)
                {
                }
            }
            return null;
        }
    }
}
