/*
 * Classroom row with its name and a stored student count.
 */
namespace Business.Models
{
    public class Classroom
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int StudentCount { get; set; }
    }
}
