/*
 * Sender details nested in a send response, filled during deserialization.
 */
namespace Renberen.Tools.VFP.Models.UTalk
{
    public class SentByOrganizationMember
    {
        public bool muted { get; set; }
        public string id { get; set; }
    }
}
