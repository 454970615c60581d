/*
 * Concrete PetDetailSkill with no additions, so it behaves exactly like its base panel.
 */
using UnityEngine;

public class PetDetailPvpSkill : PetDetailSkill
{
}
