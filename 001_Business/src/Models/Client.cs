/*
 * Stored client account with type text, classroom ids, display data, settings text, credentials
 * and flags, plus the ClientType enum that numbers client kinds.
 */
namespace Business.Models
{
    public class Client
    {
        public int Id { get; set; }
        public string ClientType { get; set; }
        /// <summary>
        /// All classroom ids are kept in one string; this file does not parse them.
        /// </summary>
        public string ClassroomIds { get; set; }
        public string? LocationDescription { get; set; }
        public string? DisplayName { get; set; }
        public string? SettingJson { get; set; }

        public string? UserName { get; set; }
        public string? Password { get; set; }
        public bool IsMapped { get; set; }
        public bool IsPasswordRequired { get; set; }
        public bool IsBanned { get; set; }








    }

    /// <summary>
    /// The enum shares its name with the string ClientType property above, and nothing here
    /// converts between them; NotSelected is zero, so it is the default value.
    /// </summary>
    public enum ClientType
    {
        NotSelected=0,
        MobileUser = 1,
        WebClient = 2,  
        WebPanel = 3,
        MobileClient = 4,
        DesktopKiosk = 5,
        classroomDesktop = 6,
        classroomDesktopMobile = 7,
    }
}
