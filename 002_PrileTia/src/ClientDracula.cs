/*
 * Switches a hero between a hidden-mesh form and a normal form, depending on which attack index
 * begins when the hero enters the attacking state.
 */
using System;
using PrileTia.Endgods;
using PrileTia.Endgods.BattleLogic;
using PrileTia.Endgods.BattleLogic.Entities.Hero;
using PrileTia.Endgods.Client;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using UnityEngine;
using Random = UnityEngine.Random;

public class ClientDracula : ClientHero
{
    public int BatFormSkillIndex;
    public int NormalFormSkillIndex;

    public override void ChangeState(BattleHeroStateChangeEventArgs args)
    {
        // If _skin is still null, Start is run here on demand before the base class handles the
        // state change.
        if (_skin == null) Start();
        base.ChangeState(args);

        if (args.CurrentState == HeroStatus.Attacking)
        {
		    if (args.AttackIndex == BatFormSkillIndex)
			{
                HideMesh();
                // After the mesh is hidden, the ring and the HUD are switched on if present, so
                // they stay shown in bat form.
                if (Ring != null)
                    Ring.gameObject.SetActive(true);

                if (Hud != null)
                    Hud.gameObject.SetActive(true);
            }

            // This is not an else branch. If both index fields hold the same value, the mesh is
            // hidden and then shown again in the same call.
            if (args.AttackIndex == NormalFormSkillIndex)
            {
                ShowMesh();
            }
	    }
    }
}
