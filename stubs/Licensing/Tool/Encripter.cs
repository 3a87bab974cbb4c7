// Stand-in for the product maker's licence tool (Prism.Licensing.Tool). Decrypting an offline
// licence key needs the vendor's key, which is not here, so every key is refused.
using System;

namespace Prism.Licensing.Tool
{
    public static class Encripter
    {
        public static string DecryptFirewalledFromWeb(string key)
        {
            throw new InvalidOperationException("The offline licence key can't be decrypted without the vendor's key.");
        }
    }
}
