/// <summary>
/// The game's systems, as the server numbers them in quests, mails and redirects ("game_system",
/// "system"); 0 to 26 as the quest mapping numbers them, the later ones after.
/// </summary>
// Quest 10003 Enum與ID mapping用的
public enum GameSystem
{	
	SYSTEM = 0,
	BATTLE,//1
	Story,//2
	Chapter,//3
	GM,//4

	GUILD,//5
	MAIL,//6
	PvP,//7
	Friend,//8
	SignInReward,//9

	Summon,//10
	CMS,//11
	Auth,//12
	Mall,//13
	Pet,//14

	God,//15
	PushNotification,//16
	Achievement,//17
	Coop,//18
	User,//19

	VIP,//20
	Stage,//21
	ClockTower,//22
	Explore,//23
	Store,//24

	GameItem,//25
        COMPANION,//26
	Quest,
	PVPTower,
	DeathMatch,
	EventShop,
	GameEvent,
	Kizuna,
	PetEvent,
	Carnival,
	EXCHANGE,
	WhatSexEventShop,
	WheelOfFortune,
}
