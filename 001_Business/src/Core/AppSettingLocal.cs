/*
 * Process-wide settings kept in static properties; each stays null until startup code assigns it.
 */
namespace Business.Core
{
    public static class AppSettingLocal
    {
        public static string DbType { get; set; }
        public static string ConnectionString {  get; set; }
        public static string SchoolCode { get; set; }
        public static string ProductVersion { get; set; }
    }
}
