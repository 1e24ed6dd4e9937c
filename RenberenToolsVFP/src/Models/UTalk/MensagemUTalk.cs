/*
 * JSON body of a text send. Newtonsoft.Json writes these names exactly as declared, so renaming
 * one changes the request.
 */
namespace Renberen.Tools.VFP.Models.UTalk
{
    public class MensagemUTalk
    {
        public string toPhone { get; set; }
        public string fromPhone { get; set; }
        public string organizationId { get; set; }
        public string message { get; set; }
        public string file { get; set; }
        public bool skipReassign { get; set; }
    }
}
