// Namespaces that the network layer and the client managers over it (GameClientMgr, APIManager)
// import but that hold no types of their own. They are declared here so those using directives
// resolve.

namespace PrileTia.Endgods.Net.Chat.Enum
{
}

namespace PrileTia.Endgods.Net.Http
{
}

namespace PrileTia.Endgods.Net.Payload
{
}

namespace PrileTia.Endgods.Net.Photon.Serialization
{
}

namespace PrileTia.Endgods.Net.Services
{
}

namespace PrileTia.Endgods.Net.Services.LoadBalancer
{
}

namespace PrileTia.Endgods.Net.Services.NiceSocket
{
}

namespace PrileTia.Endgods.Net.Services.UnitySocket
{
}

namespace PrileTia.Endgods.Net.Services.WP8Socket
{
}

namespace PrileTia.Endgods.Net.Services.WinStoreSocket
{
}

namespace PrileTia.Endgods.Net.Util
{
}

namespace EndgodMessages
{
}

namespace PrileTia.Endgods.Utility
{
}

namespace PrileTia.Endgods.Domain.CommandInfo.Util
{
}
