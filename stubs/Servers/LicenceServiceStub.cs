// Stand-in for the product's licence service and the licensing server. Like every licence server
// here it always refuses: every request is answered 403, so no licence is ever granted.
using System;

namespace Stubs.Servers
{
    public class LicenceServiceStub : StubServer
    {
        public LicenceServiceStub()
            : base(pathAndQuery => Tuple.Create(403, "{\"error\":\"licence refused\"}"))
        {
        }
    }
}
