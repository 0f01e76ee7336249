// The client imports this namespace (ClientHero.cs) without using any type from it.
namespace PrileTia.Endgods.Hero
{
}
