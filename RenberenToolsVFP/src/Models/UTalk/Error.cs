/*
 * Problem-details body of a failed send; EnviarMensagem reads only detail.
 */
namespace Renberen.Tools.VFP.Models.UTalk
{
    public class Error
    {
        public string type { get; set; }
        public string title { get; set; }
        public int status { get; set; }
        public string detail { get; set; }
        public string traceId { get; set; }
    }
}
