/*
 * Links a student movement id to a client id, with ProcessDate set to the local creation time, two
 * optional times, a transfer flag and an optional Guid.
 */
namespace Business.Models
{

    public class StudentMovementResponse
    {
        public int Id { get; set; }
        public DateTime ProcessDate { get; set; } = System.DateTime.Now;
        public DateTime? ForverdedDate { get; set; }
        public DateTime? AnnouncementDate { get; set; }
        public int ClientId { get; set; }
        public int StudentMovementId { get; set; }
        public bool Transferred { get; set; }
        public Guid? GuidId { get; set; }
    }
}
