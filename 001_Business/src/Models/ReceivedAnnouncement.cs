/*
 * Announcement row for a student and a parent, with names, classroom, image and sound URLs,
 * movement type, a process time and a Guid.
 */
namespace Business.Models
{
    public class ReceivedAnnouncement
    {
        public int Id { get; set; }
        public int StudentId { get; set; }
        public int ParentId { get; set; }
        public string ParentType { get; set; }
        public int ClassroomId { get; set; }
        public string StudentImageUrl { get; set; }
        /// <summary>
        /// Optional camera image text; ReceivedAnnouncementClient has no such field.
        /// </summary>
        public string ? CameraImage { get; set; }
        public string StudentSoundUrl { get; set; }
        public string ParentImageUrl { get; set; }
        public string MovementType { get; set; }
        public string ParentFullName { get; set; }
        public string StudentFullName { get; set; }
        public string ClassroomName { get; set; }
        public DateTime ProcessDate { get; set; }
        /// <summary>
        /// Nullable, unlike ProcessDate, so null here means no time has been recorded.
        /// </summary>
        public DateTime? ForverdedDate { get; set; }
        public DateTime? AnnouncementDate { get; set; }
        public Guid GuidId { get; set; }




    }
}
