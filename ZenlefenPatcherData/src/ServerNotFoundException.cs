/*
 * Exception whose message names flat or compressed file servers, chosen by the flag passed to its
 * constructor.
 */
namespace Zenlefen.Patcher.Data
{
    public class ServerNotFoundException : System.Exception
    {
        private bool IsFlat;

        public ServerNotFoundException(bool isFlat) : base(isFlat ? "Flat file servers not found" : "Compressed file servers not found")
        {
            IsFlat = isFlat;
        }
    }
}
