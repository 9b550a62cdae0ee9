/*
 * Client-side form of ReceivedAnnouncement without CameraImage, adding photo data both as bytes
 * and as text.
 */
namespace Business.Models
{
    public class ReceivedAnnouncementClient
    {
        public int Id { get; set; }
        public int StudentId { get; set; }
        public int ParentId { get; set; }
        /// <summary>
        /// These defaults, an empty ParentType and the Entry text as MovementType, differ from
        /// ReceivedAnnouncement, whose strings start null.
        /// </summary>
        public string ParentType { get; set; } = "";
        public int ClassroomId { get; set; }
        public string StudentImageUrl { get; set; }
        public string StudentSoundUrl { get; set; }
        public string ParentImageUrl { get; set; }
        public string MovementType { get; set; } = "Giriş";
        public string ParentFullName { get; set; }
        public string StudentFullName { get; set; }
        public string ClassroomName { get; set; }
        public DateTime ProcessDate { get; set; }
        public DateTime? ForverdedDate { get; set; }
        public DateTime? AnnouncementDate { get; set; }
        public Guid GuidId { get; set; }

        /// <summary>
        /// The two photo fields are independent and both start null; nothing here keeps them in
        /// step.
        /// </summary>
        public byte [] FotoFileData {  get; set; }
        public string FotoFileDataString { get; set; }
    }
}
