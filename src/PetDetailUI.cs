/*
 * MonoBehaviour with no fields or methods.
 */
using GameEngine_Pet;
using GameEngine_Pet.Skill;
using Newtonsoft.Json;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class PetDetailUI : MonoBehaviour
{
}
