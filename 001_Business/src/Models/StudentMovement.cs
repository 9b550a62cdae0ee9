/*
 * Student movement record with parent, classroom, media URLs, reader type, access number, webcam
 * image URL and a Guid.
 */
namespace Business.Models
{
    public class StudentMovement
    {
        public int Id { get; set; }
        public int StudentId { get; set; }
        public int ParentId { get; set; }
        public string ParentType { get; set; } = "";
        public int ClassroomId { get; set; }
        public string StudentImageUrl { get; set; }
        public string StudentSoundUrl { get; set; }
        public string ParentImageUrl { get; set; }
        /// <summary>
        /// Defaults to the same text as ReaderWorkType.Entry.
        /// </summary>
        public string MovementType { get; set; } = "Giriş";
        public DateTime CreateDate { get; set; }
        public string? ParentFullName { get; set; }
        public string StudentFullName { get; set; }
        public string ClassroomName { get; set; }
        /// <summary>
        /// New movements start selected and not transferred; ReaderType and AccessNumber start
        /// empty rather than null.
        /// </summary>
        public bool MovementSelect { get; set; } = true;
        public string ReaderType { get; set; } = "";
        public string? AccessNumber { get; set; } = "";
        public Guid GuidId { get; set; }
        /// <summary>
        /// Computed on each read, giving the 36-character hyphenated form of GuidId.
        /// </summary>
        public string GuidIdToString => GuidId.ToString();

        public string WebcamImageUrl { get; set; }
        public bool Transferred { get; set; } = false;
    }
}
