/*
 * Holds one ReceivedAnnouncementClient together with client usernames and a school code.
 */
namespace Business.Models.Dto
{
    public class StudentAnnouncementDto
    {
       public StudentAnnouncementDto()
        {
            // Starts non-null with that class's defaults, so callers can set its fields directly;
            // ClientUserName still starts null.
            this.StudentMovement=new ReceivedAnnouncementClient();
        }
        public ReceivedAnnouncementClient StudentMovement { get; set; }
        public ICollection<string> ClientUserName { get; set; }
        public string SchoolCode { get; set; }

    }
}
