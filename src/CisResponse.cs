/*
 * Data-contract wrapper carrying one identifier, serialized under the member name id.
 */
using System.Runtime.Serialization;

namespace Obrotro.MSILogAnalyzer
{
    [DataContract]
    public class CisResponse
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        public CisResponse(string res)
        {
            this.Id = res;
        }
    }
}
