namespace Business.Models
{
    /// <summary>
    /// Time-of-day window during which a student is announced in a given classroom.
    /// </summary>
    public class StudentAnnouncementClass
    {
        public int Id { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
        public int StudentId { get; set; }
        /// <summary>
        /// Navigation object is not filled by this class; only ClassroomId is guaranteed.
        /// </summary>
        public virtual Classroom Classroom { get; set; }
        public int ClassroomId { get; set; }
    }
}
