// Namespaces that some files import but that hold no types of their own. They are declared here
// so those using directives resolve.

namespace PrileTia.Endgods.BattleLogic.Skills.Base
{
}

namespace PrileTia.Endgods.Domain.Script
{
}

namespace PrileTia.Endgods.Domain.StatisticsData
{
}

namespace PrileTia.Endgods.DataModels
{
}

namespace PrileTia.Helper
{
}
