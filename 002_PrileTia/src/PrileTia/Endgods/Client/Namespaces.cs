// Namespaces that the client battle views (ClientProjectile, ClientDracula, HeroHud) import but that
// hold no types of their own. They are declared here so those using directives resolve.

namespace PrileTia.Endgods.Client
{
}

namespace PrileTia.Endgods.BattleLogic.Entities.Hero
{
}
