/*
 * Profile edit request carrying first name, last name and country as plain strings.
 */
namespace ConfigR.Model
{
    public class EditProfileRequest
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Country { get; set; }
        
    }
}
