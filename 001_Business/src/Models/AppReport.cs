/*
 * Named report entry whose ReportName must be set in initializers and whose UpdateTime defaults to
 * the local creation time.
 */
namespace Business.Models
{
    public class AppReport
    {
        public int Id { get; set; }
        public required string ReportName { get; set; }
        public string? ReportValue { get; set; }
        public DateTime UpdateTime { get; set; } = DateTime.Now;

    }
}
