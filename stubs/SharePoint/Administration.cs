// Stand-in for the SharePoint object model: the web application and its IIS zones, each with the
// folder of its site.
namespace Microsoft.SharePoint.Administration
{
    using System.Collections.Generic;
    using System.IO;

    public enum SPUrlZone
    {
        Default,
        Intranet,
        Internet,
        Custom,
        Extranet
    }

    public class SPWebApplication
    {
        public SPWebApplication()
        {
            IisSettings = new Dictionary<SPUrlZone, SPIisSettings>();
        }

        public Dictionary<SPUrlZone, SPIisSettings> IisSettings { get; private set; }
    }

    public class SPIisSettings
    {
        public DirectoryInfo Path { get; set; }
    }
}
