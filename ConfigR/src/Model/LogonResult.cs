/*
 * Result of a logon, holding the returned User.
 */
namespace ConfigR.Model
{
    public class LogonResult
    {
        public User User { get; set; }
    }
}
