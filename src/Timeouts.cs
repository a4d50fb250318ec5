/*
 * Wait limits in milliseconds, all 5000. As constants they also serve as default parameter values.
 */
namespace onyx_dotnet_api
{
    public class Timeouts
    {
        public const int SetConfigurationTimeout = 5000;
        public const int WaitResponseTimeout = 5000;
        public const int WriteReadTimeout = 5000;
        public const int WaitAcknowledgeTimeout = 5000;
    }
}
