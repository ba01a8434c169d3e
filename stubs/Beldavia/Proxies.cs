// Stand-in for the Beldavia V3 client API: the application server end point. The stand-in serves
// only this machine, named by an empty server.
namespace Beldavia.Core.Proxies
{
    public enum ServerCommunicationType { Undefined, ClientServer, TRS }

    public enum CommunicationProtocol { Remoting, WinPipe, Http, TCP }

    public class BeldaviaEndPoint
    {
        public BeldaviaEndPoint(string applicationServer)
        {
            ApplicationServer = applicationServer ?? string.Empty;
        }

        internal string ApplicationServer { get; private set; }
    }
}
