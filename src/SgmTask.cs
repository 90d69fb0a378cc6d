/*
 * Shape of each element in the API's JSON reply, filled by property name; responseData holds that
 * item's result code and message.
 */
using time.track.utils.Shared;

namespace time.track.logic
{
    public class SgmTask
    {
        public string workOrderId { get; set; }
        public string date { get; set; }
        public string duration { get; set; }
        public string employeeCode { get; set; }
        public SgmTaskResponse responseData { get; set; }

    }

    public class SgmTaskResponse
    {
        public string result { get; set; }
        public string message { get; set; }
    }
}
