/*
 * Client description whose Type defaults to the member name of ClientType.DesktopKiosk.
 */
using Business.Core;

namespace Business.Models
{
    public class ClientModel
    {
        public string Username { get; set; } = null;
        public string Type { get; set; } = "DesktopKiosk";
        /// <summary>
        /// Read at construction, so AppSettingLocal.ProductVersion must be set first, or Version
        /// starts null.
        /// </summary>
        public string Version { get; set; } = AppSettingLocal.ProductVersion;
        public string SchoolCode { get; set; }
        public string SchoolFullName { get; set; }
        public string DisplayName { get; set; }
        public string DesktopName { get; set; }
    }
}
