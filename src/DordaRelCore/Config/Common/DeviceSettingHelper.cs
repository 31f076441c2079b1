/*
 * Looks up a logger's product name from its model code.
 */
using System;
using System.Globalization;
using TorvaRix.Common;

namespace DordaRelCore.Config.Common
{
    public static class DeviceSettingHelper
    {
        /// <summary>
        /// code is four lowercase hex digits; the name is the NoReuseDevice member of that value
        /// with _ as a space ("0213" gives "Tempod 90S"), null for an unknown code.
        /// </summary>
        public static string GetDeviceNameByCode(string code)
        {
            int value;
            if (!int.TryParse(code, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value) || !Enum.IsDefined(typeof(DeviceField.NoReuseDevice), value))
                return null;
            return ((DeviceField.NoReuseDevice)value).ToString().Replace("_", " ");
        }
    }
}
