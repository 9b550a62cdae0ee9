/*
 * Personnel record with contact data, image, access number and an active flag.
 */
namespace Business.Models
{
    public class Personnel
    {
       public int Id { get; set; }
       public string Name { get; set; }
       public string Surname { get; set; }
       public string MobilePhone { get; set; }
       public string ImageUrl { get; set; }
       /// <summary>
       /// Computed on each read; a null part counts as empty, so Name "A" with a null Surname gives
       /// "A ".
       /// </summary>
       public virtual string FullName => Name + " " + Surname;
       public bool IsActive { get; set; }
        public string AccessNumber { get; set; }
    }
}
