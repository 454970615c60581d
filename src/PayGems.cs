/*
 * Gem purchase item whose requests go to the gem purchase API path.
 */
using System;

[Serializable]
public class PayGems : Payable 
{
    public int bonus;
    public int gems;
    public PayGems(){ 
        gems = 1; 
    }

    public override string API 
    {
        get { return APIPath.PurchaseGem; }
    }
}
