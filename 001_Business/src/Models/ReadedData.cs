/*
 * Read result tagged by DataType text, which defaults to the Student constant, with an untyped
 * payload and an optional Guid.
 */
namespace Business.Models
{
    public class ReadedData
    {
        public const string DataTypeStudent = "Student";
        public const string DataTypePersonnel = "Personnel";
        public string DataType { get; set; } = ReadedData.DataTypeStudent;
        public object Payload { get; set; }
        public Guid? GuidId { get; set; }

    }
}
