/*
 * Runs the attack phase of a battle as coroutines. One coroutine shows the passive effects that
 * pets queued when they moved in and refreshes player skill cooldown icons. Another ends a move:
 * it either finishes the move while moves remain, or clears target markers and starts the attack.
 * _AttackStart either loops whole PvP rounds until the game ends or a side loses, or runs one
 * player attack and one enemy reply. In both cases it fires buff hooks around each attack.
 * DelayTriggerBattleIcon sets the shared _petCanCastSkill flag to allow skill casting again.
 */
using System.Collections;
using System.Collections.Generic;
using GameEngine_Pet;
using GameEngine_Pet.Skill;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class CoreGameSystem : MonoBehaviour
{
    /// <summary>
    /// Waits one second, then shows each queued passive effect. Skill cooldown values go to battle
    /// icons only for player pets, and only outside quick PvP mode.
    /// </summary>
    private IEnumerator UpdateBattleIcon()
    {
        yield return new WaitForSeconds(1f);

        foreach (Pet current in _playerPets)
        {
            if (current.showEffectAfterMoveIn)
            {
                ShowPassiveEffect(current);
            }

            // The flag is cleared whether or not an effect was shown, so a pet's effect plays at
            // most once per move-in.
            current.showEffectAfterMoveIn = false;
            if (current.battleIcon != null && !m_IsQuickPVPMode)
            {
                current.battleIcon.SetSkillCDValue(current.runtimeSkill.GetSkillCD(), current.runtimeSkill.GetSkillMaxCD(true));
            }
        }

        foreach (Pet current2 in _enemyPets)
        {
            if (current2.showEffectAfterMoveIn)
            {
                ShowPassiveEffect(current2);
            }

            current2.showEffectAfterMoveIn = false;
        }
    }

    /// <summary>
    /// Nothing here sets _petCanCastSkill back to false; this only turns casting back on after the
    /// delay.
    /// </summary>
    public IEnumerator DelayTriggerBattleIcon(float delay)
    {
        yield return new WaitForSeconds(delay);
        _petCanCastSkill = true;
    }

    /// <summary>
    /// The delay applies only when no moves remain. With moves left, the check below runs at once.
    /// </summary>
    private IEnumerator DelayMoveEnd(float delay)
    {
        if (MoveGetRemain() <= 0)
        {
            yield return new WaitForSeconds(delay);
        }

        // Proceeds only when the state is not GAME_WORKING and at least one enemy is still alive.
        if (_gameState != GameState.GAME_WORKING && !isAllEnemyDead(false))
        {
            WaitForSeconds wait = new WaitForSeconds(0.1f);
            // Polls every 0.1 seconds while paused, so a pause holds the transition. The remaining
            // moves are checked again after it.
            while (_gameState == GameState.GAME_PAUSED)
            {
                yield return wait;
            }

            if (MoveGetRemain() > 0)
            {
                moveEnd();
            }
            else
            {
                // The loop starts at index 1, so the first targeted pet keeps its marker. Markers
                // of later entries are cleared only if that pet is alive.
                for (int i = 1; i < targetedPets.Count; i++)
                {
                    if (targetedPets[i] != null && targetedPets[i].IsAlive())
                    {
                        targetedPets[i].targetMarker.Off();
                    }
                }

                // In a coop battle the attack starts here only after switchToSingle is set.
                if (!IsCoopBattle || switchToSingle)
                {
                    GoAttack();
                }
            }
        }
    }

    private IEnumerator _AttackStart()
    {
        changeGameState(GameState.GAME_ATTACKING);
        Mode.justBattleIn = false;
        if (IsPVP)
        {
            int firstIndex = 0;
            int secondIndex = 0;
            Pet attacker = null;
            List<Pet> firstTeam = null;
            List<Pet> secondTeam = null;
            // Turn order is fixed once for the whole PvP fight. The team that goes first attacks
            // first in every round.
            bool playerFirst = IsPlayerAttackFirstAtPVP();
            if (!playerFirst)
            {
                firstTeam = _enemyPets;
                secondTeam = _playerPets;
            }
            else
            {
                firstTeam = _playerPets;
                secondTeam = _enemyPets;
            }

            // Each pass is one round: the first team's attack, its turn end, the second team's
            // attack, round counters, the other turn end, then resets. The loop exits only through
            // the breaks, which follow each step that can end the game.
            while (true)
            {
                foreach (Status_Buff buff in GetAllBuffs<Status_Buff>(true, true, true, true, true, true))
                {
                    buff.BeforeAttackFlow();
                }

                if (_gameEnd || CheckLose())
                {
                    break;
                }

                // The index advances every round even when no pet is returned.
                attacker = PickPetFrom(firstTeam, firstIndex++, true);
                if (attacker != null)
                {
                    AttackTurnPvpNoWait(attacker);
                }

                // Move and action counters rise even when no attacker was picked.
                Mode.moveTotal++;
                Mode.actionTotal++;
                // Only _gameEnd is checked right after an attack; a loss is checked after revives.
                if (_gameEnd)
                {
                    break;
                }

                // When PickPetFrom returned null, the side is taken from the first team instead of
                // attacker.IsPlayer.
                bool firstSide = attacker != null ? attacker.IsPlayer : playerFirst;
                foreach (Status_Buff buff in GetAllBuffs<Status_Buff>(firstSide, !firstSide, true, true, true, true))
                {
                    buff.AfterAttackEnd();
                }

                AttackEndReviveNoWait();
                if (_gameEnd || CheckLose())
                {
                    break;
                }

                // This turn end goes to whichever side attacked first. The other side's turn end
                // comes after the round counters increase.
                if (playerFirst)
                {
                    PvpPlayerTurnEnd();
                }
                else
                {
                    PvpEnemyTurnEnd();
                }

                if (_gameEnd || CheckLose())
                {
                    break;
                }

                attacker = PickPetFrom(secondTeam, secondIndex++, true);
                if (attacker != null)
                {
                    AttackTurnPvpNoWait(attacker);
                }

                Mode.moveTotal++;
                Mode.actionTotal++;
                if (_gameEnd)
                {
                    break;
                }

                bool secondSide = attacker != null ? attacker.IsPlayer : !playerFirst;
                foreach (Status_Buff buff in GetAllBuffs<Status_Buff>(secondSide, !secondSide, true, true, true, true))
                {
                    buff.AfterAttackEnd();
                }

                AttackEndReviveNoWait();
                if (_gameEnd || CheckLose())
                {
                    break;
                }

                foreach (Status_Buff buff in GetAllBuffs<Status_Buff>(true, true, true, true, true, true))
                {
                    buff.AfterAttackFlow();
                }

                if (_gameEnd || CheckLose())
                {
                    break;
                }

                Mode.round++;
                Mode.roundTotal++;
                if (playerFirst)
                {
                    PvpEnemyTurnEnd();
                }
                else
                {
                    PvpPlayerTurnEnd();
                }

                if (_gameEnd || CheckLose())
                {
                    break;
                }

                // StatusLimit hooks run before RemoveEndedBuffs, so limits that expire this round
                // still get WhenMoveEnd and WhenRoundEnd first.
                decreaseSkillCdTurn();
                nextRoundAllPetsReset();
                foreach (Pet teamPet in GetTeam(true, true, true))
                {
                    resetPetDmgContainer(teamPet, false);
                    foreach (StatusLimit limit in teamPet.GetAllBuffs<StatusLimit>(true, true, false))
                    {
                        limit.WhenMoveEnd();
                        limit.WhenRoundEnd();
                    }

                    teamPet.RemoveEndedBuffs();
                    teamPet.CheckBuffStatus();
                }

                currentMode.turn++;
                CheckPassiveSkills(true);
                CheckPassiveSkills(false);
                // Yields a frame only every fifth turn, for example at turns 5 and 10. Other
                // rounds run back to back in the same frame.
                if (currentMode.turn % 5 == 0)
                {
                    yield return new WaitForEndOfFrame();
                }
            }
        }
        else
        {
            // Outside PvP, one pass runs the player attack, the enemy reply and the round end,
            // with no loop.
            decreaseTurn();
            descreaseEnemyPetsSkillTurn();
            updateTurnUI();
            displayAvailableBlocks();
            AttackStartUI();
            foreach (Status_Buff buff in GetAllBuffs<Status_Buff>(true, true, true, true, true, true))
            {
                buff.BeforeAttackFlow();
            }

            AttackTurnPlayerNoWait();
            AttackSwitchTurnNoWait();
            // After the player attack, AfterAttackEnd runs with the first flag true and the second
            // false. The PvP branch passes the player side in that first flag.
            foreach (Status_Buff buff in GetAllBuffs<Status_Buff>(true, false, true, true, true, true))
            {
                buff.AfterAttackEnd();
            }

            // If the player is dead, the enemy attack and skills are skipped. Enemy target markers
            // are switched off before enemies act.
            if (!currentMode.IsPlayerDead)
            {
                foreach (Pet enemyPet in GetEnemyTeam(true))
                {
                    if (enemyPet.targetMarker != null)
                    {
                        enemyPet.targetMarker.Off();
                    }
                }

                AttackTurnEnemyNoWait();
                AttackTurnEnemySkillNoWait();
            }

            foreach (Status_Buff buff in GetAllBuffs<Status_Buff>(false, true, true, true, true, true))
            {
                buff.AfterAttackEnd();
            }

            AttackEndReviveNoWait();
            foreach (Status_Buff buff in GetAllBuffs<Status_Buff>(true, true, true, true, true, true))
            {
                buff.AfterAttackFlow();
            }

            AttackEndUI();
            ResetShake();
            roundEnd((int)Mode.round);
        }

        yield return null;
    }
}
