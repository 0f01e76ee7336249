// Namespaces that the analytics managers import but that hold no types of their own. They are
// declared here so those using directives resolve.

namespace PrileTia.Endgods.Common.Networking
{
}

namespace PrileTia.Endgods.Common.UI
{
}
