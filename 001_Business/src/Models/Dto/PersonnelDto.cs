/*
 * Personnel record for transfer, with a type number and type name, active and mapped flags,
 * timestamps and staff movements.
 */
using System.ComponentModel;

namespace Business.Models.Dto
{
    public class PersonnelDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public string MobilePhone { get; set; }
        public string ImageUrl { get; set; }
        public string Password { get; set; }
        public int PersonnelType { get; set; }
        public bool IsActive { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public string Description { get; set; }
        public bool IsMapped { get; set; }
        public string AccessNumber { get; set; }
        /// <summary>
        /// Null until assigned; nothing here creates the list.
        /// </summary>
        public List<StaffMovementDto> StaffMovements { get; set; }

        public string PersonTypeName { get; set; }

        /// <summary>
        /// Stored text rather than built from Name and Surname the way Personnel.FullName is, so it
        /// has to be filled separately.
        /// </summary>
        public string FullName {  get; set; }

    }
}
