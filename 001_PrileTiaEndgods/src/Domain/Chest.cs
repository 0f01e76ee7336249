/*
 * A single reward item in a chest, described by reward type, item id and amount.
 */
using PrileTia.Endgods.Domain.Enum;


namespace PrileTia.Endgods.Domain
{
    public class Chest
    {

        private BattleRewardType fieldrewardItemType;
        private int fielditemID;
        private int fieldrewardAmount;               // amount


        #region Getters and Setters

        public BattleRewardType rewardItemType
        {
            get { return fieldrewardItemType; }
            set { fieldrewardItemType = value; }
        }

        public int itemID
        {
            get { return fielditemID; }
            set { fielditemID = value; }
        }

        public int rewardAmount
        {
            get { return fieldrewardAmount; }
            set { fieldrewardAmount = value; }
        }

        /// <summary>
        /// Defaults describe an empty chest, with reward type None, item id -1 and amount 0, and
        /// these values hold until the setters are used.
        /// </summary>
        public Chest()
        {
            this.rewardItemType = BattleRewardType.None;
            this.itemID = -1;
            this.rewardAmount = 0;
        }

        #endregion
    }
}
