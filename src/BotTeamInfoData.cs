/// <summary>
/// A bot teammate: teammate data whose team comes from the friend selection page's bot list.
/// </summary>
public class BotTeamInfoData : TeamateData
{
}
