/*
 * Turns one reward, given as asset fields or a JSON node, into pet draw data. The data holds the
 * pet ID, whether the reward is a god pet or god fragment, and the fragment count.
 */
using LitJson;
using SimpleJSON;

public class SummonPetData
{
    private string _petID = string.Empty;

    private bool _isPetGod;

    private int _fragments;

    private RewardData _rewardData;

    public string PetID
    {
        get
        {
            return _petID;
        }
        set
        {
            _petID = value;
        }
    }

    public bool IsPetGod
    {
        get
        {
            return _isPetGod;
        }
        set
        {
            _isPetGod = value;
        }
    }

    public int Fragments
    {
        get
        {
            return _fragments;
        }
        set
        {
            _fragments = value;
        }
    }

    public RewardData DataReward
    {
        get
        {
            return _rewardData;
        }
    }

    public SummonPetData(RewardType AssetType, string AssetID, int Value)
    {
        _rewardData = new RewardData(AssetType, AssetID, Value);
        assignValue();
    }

    public SummonPetData(JSONNode nodeData)
    {
        // A null node leaves the defaults: an empty `PetID`, not god, 0 fragments and a null
        // `DataReward`.
        if (nodeData != null)
        {
            _rewardData = new RewardData(nodeData);
            assignValue();
        }
    }

    private void assignValue()
    {
        if (_rewardData != null)
        {
            PetID = _rewardData.AssetId;
            // GodFragment and GodPet count as god. Only the fragment types carry a count. For
            // example, GodFragment with value 5 gives god true and 5 fragments, and GodPet gives
            // god true with 0 fragments.
            IsPetGod = (_rewardData.RewardType == RewardType.GodFragment || _rewardData.RewardType == RewardType.GodPet);
            Fragments = ((_rewardData.RewardType == RewardType.PetFragment || _rewardData.RewardType == RewardType.GodFragment) ? _rewardData.Value : 0);
        }
    }
}
