/*
 * Battle outcomes numbered 0 to 7 as bytes; the aliases reuse Win, Lose and QuitLocal and add no
 * values.
 */
namespace PrileTia.Endgods.Domain.Enum
{
    public enum BattleResult : byte
    {
        Win = 0,
        Lose,
        Draw,
        QuitLocal,
        QuitRemote,
        Invalid,
        Cancel,
        OmittedLose,

        // The client's spellings.
        VictoryLow = Win,
        DefeatLow = Lose,
        VICTORY = Win,
        DEFEAT = Lose,
        QUIT = QuitLocal
    }
}
