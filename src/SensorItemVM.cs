/*
 * Data types for scanned devices: SensorItemVM is a grid row, and Sensor inside SensorExport is
 * the shape written to the export file.
 */
using System.Collections.Generic;
using System.Linq;

namespace CEMonitorAppSensorScanner
{
    /// <summary>
    /// Codes are grouped by manufacturer in blocks of ten thousand; under Newtonsoft's default
    /// settings the numeric value is what lands in exported JSON.
    /// </summary>
    public enum DeviceId : long
    {
        //Papauch 
        Papauch_TH2E = 10001,
        Papauch_Papago = 10002,

        //Inveo
        Inveo_NanoT = 20001,
        Inveo_LanTick = 20002,

        //Vutlan
        Vutlan_8xx = 30001
    }

    public class SensorExport
    {
        public IEnumerable<Sensor> Items { get; set; } = Enumerable.Empty<Sensor>();
    }

    public class Sensor
    {
        public string? Name { get; set; }
        public DeviceId DeviceId { get; set; }
        public string MAC { get; set; } = "";
    }

    public class SensorItemVM: BaseItemVM
    {
        /// <summary>
        /// Fixed at construction and read through GetDeviceId, which picks the MQTT setup path and
        /// fills exported entries.
        /// </summary>
        DeviceId devId;
        public string Manufacturer { get; set; } = "";
        public string Model { get; set; } = "";
        public string Name { get; set; } = "";
        public string MAC { get; set; } = "";
        public string IP{ get; set; } = "";

        public SensorItemVM(DeviceId devId)
        {
            this.devId = devId;
        }
        public int Num { get; set; }
        bool export;
        /// <summary>
        /// Only Export and Info raise change notifications; later changes to the other properties
        /// do not refresh a bound view.
        /// </summary>
        public bool Export
        {
            get
            {
                return export;
            }
            set
            {
                SetField(ref export, value);
            }
        }
        string info = "";
        public string Info
        {
            get
            {
                return info;
            }
            set
            {
                SetField(ref info, value);
            }
        }

        public DeviceId GetDeviceId()
        {
            return devId;
        }
    }
}
