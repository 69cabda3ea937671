/*
 * Identity is an empty base that Empty returns bare; the two subclasses map JSON identity keys,
 * one of which contains a space, and default their employee IDs to an empty string.
 */
using Newtonsoft.Json;

namespace QuaveVan.Model
{
    public class Identity
    {
        public static Identity Empty()
        {
            return new Identity();
        }
    }

    public class AzureIdentity : Identity
    {
        [JsonProperty("objectidentifier")]
        public string AzureId { get; set; }

        [JsonProperty("employee ID")]
        public string EmployeeId { get; set; } = "";
    }

    public class WorkdayIdentity : Identity
    {
        [JsonProperty("UserName")]
        public string WorkdayEmployeeId { get; set; } = "";
    }
}
