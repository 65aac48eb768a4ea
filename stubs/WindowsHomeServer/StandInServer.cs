// Stand-in for the Windows Home Server SDK: the server's data is the XML file named by WHS_STANDIN_DATA (see README.md)
namespace Microsoft.HomeServer.SDK.Interop.v1
{
    using System;
    using System.Xml.Linq;

    /// <summary>
    /// Reads the stand-in server's data file
    /// </summary>
    internal static class StandInServer
    {
        /// <summary>
        /// Loads the file named by WHS_STANDIN_DATA; off a server (it is not set), throws NotImplementedException
        /// </summary>
        public static XDocument Load()
        {
            string path = Environment.GetEnvironmentVariable("WHS_STANDIN_DATA");
            if (string.IsNullOrEmpty(path))
            {
                throw new NotImplementedException("Not on a Windows Home Server: WHS_STANDIN_DATA is not set");
            }

            return XDocument.Load(path);
        }
    }
}
