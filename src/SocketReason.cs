/// <summary>
/// Why a socket battle or connection ended or changed; GlobalSocket logs it as an int.
/// </summary>
public enum SocketReason
{
	NoNetwork,
	Registered,
	AppPause,
	EnterFail,
	PauseQuit,
	GameWin,
	GameLose,
	LoseZero,
	LoseIce,
	LoseDeath,
	LoseDisconnect,
	MissControl,
	TimeOver,
	RoundOver,
	Win,
	Surrender,
	LoseHostQuit,
	BossNotKilled,
	ShortageOfRound,
	FinalChallengeOvertime,
	GuildNotSync,
	OwnTeamInvinsible,
}
