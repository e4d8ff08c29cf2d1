// Stand-in for XNA Framework 1.0: the storage and network namespaces exist because the game's
// using lines name them; nothing in them is called.
namespace Microsoft.Xna.Framework.Storage
{
    public class StorageContainer { }
}

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkSession { }
}
