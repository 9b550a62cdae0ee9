/*
 * Flat transfer shape for a client: numeric id, optional username and version, type text and
 * school, display, desktop and location names.
 */
namespace Business.Models
{
    public class ClientV2Dto
    {
        public int ClientId { get; set; }
        public string? Username { get; set; }
        public string Type { get; set; }
        public string? Version { get; set; }
        public string DesktopName { get; set; }
        public string SchoolCode { get; set; }
        public string SchoolFullName { get; set; }
        public string DisplayName { get; set; }
        public string LocationName {  get; set; }
    }
}
