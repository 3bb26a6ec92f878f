/*
 * Carries the user's consent choice for logging.
 */
namespace ConfigR.Model
{
    public class UpdateLoggingPreferencesRequest
    {
        public bool AgreedToLogging { get; set; }
    }
}
