/*
 * Groups two arrays of SuccessList entries with a personnel record, a Guid and a school code.
 */
namespace Business.Models.Dto
{
    public class ResponseDataDto
    {
        public SuccessList[] UnSuccessList { get; set;}
        public SuccessList[] SuccessList { get; set; }
        public Personnel  Personnel  { get; set; }
        public Guid GuidId { get; set; }
        public  string SchoolCode { get; set; }


    }

    /// <summary>
    /// Pairs one ReceivedAnnouncement with the client usernames, success type and client type text
    /// attached to it.
    /// </summary>
    public class SuccessList
    {
        public ReceivedAnnouncement StudentMovement { get; set; }
        public List<string>? ClientUserName { get; set; }
        public string? SuccessType { get; set; }
        public string? ClientType { get; set; }

    }
}
