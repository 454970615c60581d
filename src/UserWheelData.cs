using SimpleJSON;
using UniRx;

/// <summary>
/// The player's wheel record: tokens (chip), wheel coins and free spins used today. The values are
/// reactive so the wheel page and the currency labels follow every update.
/// </summary>
public class UserWheelData
{
	public WheelType wheelType;
	public ReactiveProperty<int> chip = new ReactiveProperty<int>(0);
	public ReactiveProperty<int> coin = new ReactiveProperty<int>(0);
	public ReactiveProperty<int> freeDrawCount = new ReactiveProperty<int>(0);

	public UserWheelData(int wheelType)
	{
		this.wheelType = (WheelType)wheelType;
	}

	public UserWheelData(JSONNode node)
	{
		wheelType = (WheelType)node["type"].AsInt;
		chip.Value = node["chip"].AsInt;
		coin.Value = node["coin"].AsInt;
		freeDrawCount.Value = node["free_draw_count"].AsInt;
	}

	/// <summary>
	/// Takes the values of a newer record, keeping this record's subscribers.
	/// </summary>
	public void Update(UserWheelData record)
	{
		chip.Value = record.chip.Value;
		coin.Value = record.coin.Value;
		freeDrawCount.Value = record.freeDrawCount.Value;
	}
}
