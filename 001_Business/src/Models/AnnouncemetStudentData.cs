/*
 * Flat record that puts a student, a classroom, one parent-side person, a card number and a
 * password into one row, with no behavior of its own. SyncStudentDto has the same nineteen
 * properties with the same names and types, so a copy by property name between them carries every
 * field.
 */
namespace Business.Models
{
    public  class AnnouncemetStudentData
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
