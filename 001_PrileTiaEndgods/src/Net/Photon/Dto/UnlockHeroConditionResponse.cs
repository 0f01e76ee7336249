/*
 * Response carrying one HeroUnlockConditions object in its condition field.
 */
using PrileTia.Endgods.Domain.HeroInfo;

namespace PrileTia.Endgods.Net.Photon.Dto
{
   public class UnlockHeroConditionResponse : BaseResponseMsg
   {
      public HeroUnlockConditions condition;
   }
}
