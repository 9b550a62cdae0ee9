/*
 * Key and value text pair with an active flag; both texts may be null.
 */
namespace Business.Models
{
    public class AppSetting
    {
        public int Id { get; set; }
        public string? SetKey { get; set; }
        public string? SetValue { get; set; }
        public bool IsActive { get; set; }

    }
}
