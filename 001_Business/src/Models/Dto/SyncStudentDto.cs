/*
 * Student and parent row with classroom, media URLs, announcement and SMS flags, card number and
 * password. Its nineteen properties match AnnouncemetStudentData one for one in name and type.
 * StudentAnnouncementClass drops StudentParentId but adds times and a Classroom object.
 */
namespace Business.Models.Dto
{
    public  class SyncStudentDto
    {
        public int Id { get; set; }
        public int StudentId { get; set; }
        public int ClassroomId { get; set; }
        public string ClassroomName { get; set; }
        public string StudentImageUrl { get; set; }
        public string StudentSoundUrl { get; set; }
        public bool AnnouncementClass { get; set; }
        public string StudentNameSurname { get; set; }
        public int StudentParentId { get; set; }

        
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
