// Stand-in for the product's Discovery service: serves the web configuration it is given at
// /configuration/web, where the setup's ConfigGetter reads it.
using System;

namespace Stubs.Servers
{
    public class DiscoveryServiceStub : StubServer
    {
        public const string WebConfigurationPath = "/configuration/web";

        public DiscoveryServiceStub(string webConfiguration)
            : base(pathAndQuery => pathAndQuery == WebConfigurationPath ? Tuple.Create(200, webConfiguration) : Tuple.Create(404, "{}"))
        {
        }
    }
}
