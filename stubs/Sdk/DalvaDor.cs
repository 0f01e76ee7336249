// Stand-in for the DalvaDor plug-in (not the real library): the game imports its namespace and takes nothing from it.
// A namespace only reaches another assembly through a type in it, hence one internal marker type.
namespace DalvaDor { internal static class NamespaceMarker { } }
