/*
 * Student, classroom and parent row with start and end times of day, card number and password.
 */
namespace Business.Models
{
    public class StudentAnnouncementClass
    {
        public int Id { get; set; }
        /// <summary>
        /// When mapped through Dapper after DapperConfig.Configure, these TimeSpans use
        /// TimeSpanHandler's text form.
        /// </summary>
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
        public int StudentId { get; set; }
        /// <summary>
        /// Virtual navigation object that starts null; ClassroomId and ClassroomName are stored
        /// separately and are not read from it.
        /// </summary>
        public virtual Classroom Classroom { get; set; }
        public int ClassroomId { get; set; }
        public string ClassroomName { get; set; }
        public string StudentImageUrl { get; set; }
        public string StudentSoundUrl { get; set; }
        public bool AnnouncementClass { get; set; }
        public string StudentNameSurname { get; set; }
        public int ParentId { get; set; }
        public string ParentNameSurname { get; set; }
        public string ParentMobilePhone { get; set; }
        public string ParentImageUrl { get; set; }
        public bool ParentIsActive { get; set; }
        public string ParentType { get; set; }
        public bool SendSms { get; set; }
        public bool IsParent { get; set; }
        public string CardNumber { get; set; }
        public string Password { get; set; }
    }
}
