namespace Business.Models
{
    /// <summary>
    /// Weekly open window for one reader, by day name and time of day.
    /// </summary>
    public class ReaderDeviceDoorTime
    {
        public int Id { get; set; }
        public string DayName { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
        public int ReaderDeviceId { get; set; }
        /// <summary>
        /// Null means the window never expires.
        /// </summary>
        public DateTime? EndDate { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// A default group applies when none is given.
        /// </summary>
        public string GroupName { get; set; } = "Tümü";
        public virtual Guid GuidId { get; set; }

    }
}
