using UnityEngine;
using System.Collections;

/// <summary>
/// An enemy board block that can carry a cooldown and needs DestructiontLevel hits before it is
/// destroyed.
/// </summary>
public class EnemyBlock : Block
{
    public delegate void EnemyBlockDelegate(EnemyBlock sender);

    public EnemyBlockDelegate OnDestroyBlock;
    public EnemyBlockDelegate OnTriggerBlock;
    public EnemyBlockDelegate OnDestructBlock;

    public UILabel CDLabel;

    /// <summary>
    /// Destruct level of this block
    /// </summary>
    public int DestructiontLevel = 1;
    public DestructionType DestructionType = DestructionType.Normal;
    /// <summary>
    /// A negative value means no cooldown; the label is shown only when both values are 0 or more.
    /// </summary>
    public int AutoFireMaxCD = -1;
    public int AutoFireCD = -1;
    public System.Collections.Hashtable CustomInfo = new System.Collections.Hashtable();

    // Use this for initialization
    private new void Start()
    {
        base.Start();

        if (AutoFireCD >= 0 && AutoFireMaxCD >= 0)
        {
            CDLabel.gameObject.SetActive(true);
            CDLabel.text = AutoFireCD.ToString();
        }
        // The player can never edit an enemy block.
        CanEdit = false;

    }
    public void DecreaseCD()
    {
        //if AutoFireMaxCD is smaller than 0 that means this block does not own a cooldown
        if (AutoFireMaxCD < 0)
            return;

        AutoFireCD--;

        
        //the minimum cooldown is 0

        if (AutoFireCD < 0)
            AutoFireCD = 0;

        CDLabel.text = AutoFireCD.ToString();
    }

    /// <summary>
    /// Call this if this block can be destroyed by a matching selection.
    /// </summary>
    public void DecreaseDestructionLevel()
    {
        // A block already at level 0 ignores further hits, so the destroy event fires only once
        // from here.
        if (DestructiontLevel <= 0)
            return;

        DestructiontLevel--;

        // Fires on every hit, including the last, before the destroy event.
        if (OnDestructBlock != null)
            OnDestructBlock(this);
        if (DestructiontLevel == 0)
            DestroyThisBlock();
    }

    /// <summary>
    /// Call this if this block can be destroyed by a matching selection.
    /// </summary>
    public void PrepareForTrigger()
    {
        // Unlike PrepareForDestroy, this also marks the block as triggering.
        _isTriggerring = true;
        CanDestroy = true;
        base.setEnabled(true, false);
        if(CDLabel!=null)
            CDLabel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Call this if this block can be destroyed by a matching selection.
    /// </summary>
    public void PrepareForDestroy()
    {
        CanDestroy = true;
        base.setEnabled(true, false);
        if (CDLabel != null)
            CDLabel.gameObject.SetActive(false);
    }

    public void TriggerThisBlock()
    {
        PrepareForTrigger();
        if (OnTriggerBlock != null)
            OnTriggerBlock(this);
    }

    public void DestroyThisBlock()
    {
        PrepareForDestroy();
        if (OnDestroyBlock != null)
            OnDestroyBlock(this);
    }
    

}
