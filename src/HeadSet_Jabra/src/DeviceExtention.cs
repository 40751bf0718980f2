/*
 * Parses a device path for the hex vendor and product ids that follow "vid_" and "pid_", and
 * returns both upper-cased with the invariant culture.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace HeadSets.Jabra
{
    internal static class DeviceExtention
    {
        public static void GetVidPid(this string deviceId, out string vid, out string pid)
        {
            var m = devicePathRegex.Match(deviceId);
            vid = m.Groups[VendorIdGroupName].Value.ToUpper(CultureInfo.InvariantCulture);
            pid = m.Groups[ProductIdGroupName].Value.ToUpper(CultureInfo.InvariantCulture);
        }

        private static readonly Regex devicePathRegex = new Regex(DevicePathPattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private const string VendorIdGroupName = "vendorId";
        private const string ProductIdGroupName = "productId";
        /// <summary>
        /// The lazy groups stop at the first ampersand, so "...vid_0b0e&amp;pid_1234&amp;..." gives
        /// 0B0E and 1234. If nothing matches, both outputs are empty strings.
        /// </summary>
        private const string DevicePathPattern = @"vid_(?<vendorId>[0-9a-f]*?)&pid_(?<productId>[0-9a-f]*?)&";
    }
}
