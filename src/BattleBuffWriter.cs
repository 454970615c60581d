/*
 * Declares a BattleWriter subclass that adds no members of its own.
 */
using UnityEngine;

public class BattleBuffWriter : BattleWriter
{

}
