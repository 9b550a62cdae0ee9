/*
 * Time window for one classroom: a day name, start and end times of day as TimeSpan, an optional
 * end date, an active flag and a group name.
 */
namespace Business.Models
{
    public class ClassroomAnnouncementTimeInterval
    {
        public int Id { get; set; }
        public string DayName { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
        public int ClassroomId { get; set; }
        public DateTime? EndDate { get; set; }

        public bool IsActive { get; set; }

        public string GroupName { get; set; }



    }
}
