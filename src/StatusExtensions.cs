/*
 * Treats only ONYX_OK as success; every other code counts as failure.
 */
namespace onyx_dotnet_api
{
    public static class StatusExtensions
    {
        public static bool IsSuccess(this Status status)
        {
            return status == Status.ONYX_OK;
        }
    }
}
