/*
 * The trip and settings of a Tempod logger, read and staged through its device.
 */
using System;

namespace TorvaRix
{
    public class TempodData : BaseData
    {
        public TempodData(TempodDevice device) : base(device.GetValue, device.SetValue)
        {
        }

        /// <summary>
        /// When DoWrite applied the configuration: the WriteTime it stamps. Older Tempod firmware
        /// checks the configuration file's save time against it.
        /// </summary>
        public DateTime ConfigTime { get { return WriteTime; } }
    }
}
