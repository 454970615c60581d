/*
 * Defines a page type that adds no members to SevenDayMissionPage.
 */
using UnityEngine;

public class NewbieQuestPage : SevenDayMissionPage
{
}
