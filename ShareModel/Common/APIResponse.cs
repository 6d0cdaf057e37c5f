/*
 * Result of each data-access job: status code, message and payload.
 */
namespace ShareModel.Common
{
    public class APIResponse
    {
        public string successcode { get; set; }
        public string msg { get; set; }
        public object data { get; set; }
    }
}
