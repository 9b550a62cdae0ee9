/*
 * ClientId is text here, unlike the int ids on the other client types.
 */
namespace Business.Models
{
    public class ConnectedClientList
    {
        public string SchoolCode { get; set; }
        public string ClientId { get; set; }
        public string? Username { get; set; }
    }
}
