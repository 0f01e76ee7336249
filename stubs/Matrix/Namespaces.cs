// Stand-in for the MatriX XMPP library (not the real SDK): namespaces the game imports but takes nothing from.
// A namespace only reaches another assembly through a type in it, hence one internal marker type each.
namespace Matrix.Xml { internal static class NamespaceMarker { } }
namespace Matrix.Xml.Client { internal static class NamespaceMarker { } }
namespace Matrix.Util { internal static class NamespaceMarker { } }
namespace Matrix.Collections { internal static class NamespaceMarker { } }
namespace Matrix.Extensions { internal static class NamespaceMarker { } }
namespace Matrix.Xmpp.Stream { internal static class NamespaceMarker { } }
namespace Matrix.Xmpp.Caps { internal static class NamespaceMarker { } }
namespace Matrix.Xmpp.XHtmlIM { internal static class NamespaceMarker { } }
namespace Matrix.Xmpp.PrivateStorage { internal static class NamespaceMarker { } }
namespace Matrix.Xmpp.InstantMessaging { internal static class NamespaceMarker { } }
namespace Matrix.Xmpp.DiscoNoSql { internal static class NamespaceMarker { } }
namespace Matrix.Xmpp.MucNoSql { internal static class NamespaceMarker { } }
