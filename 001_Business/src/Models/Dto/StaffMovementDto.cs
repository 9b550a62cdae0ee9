/*
 * One movement of a personnel member: type text, time and card number.
 */
namespace Business.Models.Dto
{
    public class StaffMovementDto
    {
        public int Id { get; set; }
        public int PersonnelId { get; set; }
        public string MovementType { get; set; }
        public DateTime MovementTime { get; set; }
        public string CardNumber { get; set; }
    }
}
