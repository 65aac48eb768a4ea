// Stand-in for the Windows Home Server SDK: the server's data is the XML file named by WHS_STANDIN_DATA (see README.md)
namespace Microsoft.HomeServer.SDK.Interop.v1
{
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// Information about the server
    /// </summary>
    public class WHSInfoClass
    {
        /// <summary>
        /// Gives one entry per client computer of the server
        /// </summary>
        public XElement[] GetClientComputerInfo()
        {
            return StandInServer.Load().Descendants("computer").ToArray();
        }
    }
}
