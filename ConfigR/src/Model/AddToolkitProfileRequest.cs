/*
 * Wraps a toolkit profile to be added, together with a retry count.
 */
namespace ConfigR.Model
{
    public class AddToolkitProfileRequest
    {
        public ToolkitProfile ToolkitProfile { get; set; }
        public int RetryCount { get; set; }
    }
}
