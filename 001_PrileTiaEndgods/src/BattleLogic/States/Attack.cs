/*
 * Attack state that builds one skill object per entry in the owner's skill stats and runs the
 * chosen one. Enter, Simulate and Exit forward to that skill. Scan picks the first skill, in stats
 * order, that both can and wants to execute, and exits the previous choice first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.BattleLogic.Skills;
using PrileTia.Endgods.Log;

namespace PrileTia.Endgods.BattleLogic.States
{
    public class Attack: IState
    {
        public byte SkillIndex
        {
            // Narrowed to byte, matching the index byte each skill receives in Setup.
            get { return (byte)_chosenSkillIndex; }
        }

        private readonly ILogger Logger = LoggerManager.GetCurrentLogger();

        private IHero _owner;
        private int _chosenSkillIndex;

        private readonly List<ISkill> _skills = new List<ISkill>();

        public void Setup(IHero owner)
        {
            _owner = owner;
            byte index = 0;
            foreach (var skill in _owner.Stats.Skills)
            {
                // The class is looked up by name in the Skills namespace; the Debug.Assert checks
                // run only in debug builds, and each skill's index is its position in the stats
                // list.
                var type = Type.GetType("PrileTia.Endgods.BattleLogic.Skills." + skill.ClassName);
                Debug.Assert(type != null);
                var instance = (ISkill)Activator.CreateInstance(type);
                Debug.Assert(instance != null);
                instance.Setup(index, skill, _owner);
                _skills.Add(instance);
                index++;
            }
        }

        public void Enter()
        {
            // If the chosen skill cannot run, Scan switches to one that can and Enter is retried
            // for it; if none qualifies, no skill is entered.
            if (_skills[_chosenSkillIndex].CanExecute())
            {
                _skills[_chosenSkillIndex].Enter();
            }
            else
            {
                // Checking if there is an action that hero would like to do next
                if (Scan())
                    Enter();
            }
        }

        public void Exit()
        {
            _skills[_chosenSkillIndex].Exit();
        }

        public void Simulate(float deltaTime)
        {
            _skills[_chosenSkillIndex].Simulate(deltaTime);
        }

        public bool Scan()
        {
            for (int i = 0; i < _skills.Count; i++)
            {
                if (_skills[i].CanExecute() && _skills[i].WantsExecute())
                {
                    // The old choice is exited even when the same index is selected again.
                    _skills[_chosenSkillIndex].Exit();
                    _chosenSkillIndex = i;
                    return true;
                }
            }

            return false;
        }
    }
}
