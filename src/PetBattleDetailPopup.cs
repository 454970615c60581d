/*
 * Fills a detail popup for one pet. It shows the name, element and first clan, then attack, HP,
 * recovery and defense-rate labels computed from the pet's base ability plus buffs, colored by the
 * sign of the buff contribution. It places an arrow under the pet's seat and rebuilds a scrolling
 * list of BuffDetailCell rows. When hideAbility is set, hideText replaces the numbers. Close asks
 * core to close the popup.
 */
using UnityEngine;
using GameEngine_Battle;
using GameEngine_Pet;
using GameEngine_Pet.Skill;

public class PetBattleDetailPopup : MonoBehaviour
{
    public string hideText = "???";

    public CoreGameSystem core;
    public UILabel NameLabel;
    public UISprite PropertySprite;
    public UILabel AttackLabel;
    public UILabel HPLabel;
    public UILabel RHPLabel;
    public UILabel DefenseRateLabel;
    public UISprite ClanSprite;
    public UILabel ClanLabel;

    public BoxCollider BuffBox;
    public UIScrollView BuffView;
    public UIScrollBar BuffBar;
    
    public Pet _pet;

    [SerializeField]
    protected UISprite _arrowSprite;

    [SerializeField]
    protected GameObject _buffStatusCellPrefab;
    
    public void ImportPet(Pet pet, int seat, bool hideAbility = false)
    {
        _pet = pet;
        BlockType property = pet.GetProperty();
        var battle = BattleManager.GetCurrentBattle();
        bool isInMainScene = MainSceneController.Instance != null;

        NameLabel.text = pet.PetData.Name;

        PropertySprite.spriteName = Utility.getPropertySpriteName(property);

        // This clan supplies the sprite, the label and the clan id passed to raid add-ons.
        GameEngine_Pet.PetClan clan = pet.PetData.ClanList.First(PetClan.Get(1));
        ClanSprite.spriteName = Utility.getClanSpriteName(clan.ID);
        ClanLabel.text = clan.Clan;

        BattleAbility ability = pet.GetAbility();
        float atk = ability.atk;
        float rhp = ability.rhp;

        // God ability stats are added to the base only when core is set.
        if(core != null && pet.GodAbility != null)
        {
            var godAbility = pet.GetAbility(true, pet.GodAbility);
            atk += godAbility.atk;
            rhp += godAbility.rhp;
        }

        // The _a values collect the base plus buffs from the default GetAllBuffs query; the _b
        // values collect buffs from GetAllBuffs(false, true) and raid add-ons. Only the _b totals
        // decide label colors.
        float atk_a = atk;
        float atk_b = 0;

        float rhp_a = rhp;
        float rhp_b = 0;

        if (core != null && pet.IsEnemy && core._currentBattle.Meta.enemyExtraAttackDataList.Count > 0) {
            // Enemy extra attack scales atk_a before buffs are added; for example, an atk of 1000
            // with a percent of 0.2 gives 1200.
            atk_a = atk_a * (1 + core._currentBattle.Meta.GetEnemyExtrAattackPercent(core));
        }

        foreach(var buff in pet.GetAllBuffs<BuffAbility>())
        {
            if(buff.whichAbility == BuffAbility.Which.Attack)
            {
                // Every buff is computed from the unscaled base atk or rhp, so buffs do not
                // compound with each other or with the enemy multiplier.
                atk_a += buff.GetAttack(atk, property);
            }

            if(buff.whichAbility == BuffAbility.Which.Recovery)
            {
                rhp_a += buff.GetRecovery(rhp);
            }
        }

        foreach (var buff in pet.GetAllBuffs<BuffAbility>(false, true))
        {
            if (buff.whichAbility == BuffAbility.Which.Attack)
            {
                atk_b += buff.GetAttack(atk, property);
            }

            if (buff.whichAbility == BuffAbility.Which.Recovery)
            {
                rhp_b += buff.GetRecovery(rhp);
            }
        }

        float def = 0;               
        // Up buffs lower def by v and Down buffs raise it; for example, one Down with v of 5 shows
        // "5.00%" in green.
        foreach(var buff in pet.GetAllBuffs<BuffSelfDamage>(false, true))//debuff
        {
            if (buff is BuffSelfDamage.Up) {
                def -= buff.v;
            }
            if (buff is BuffSelfDamage.Down) {
                def += buff.v;
            }
        }

        // Player pets in guild boss battles add raid buffs to the _b totals, passing the clan id
        // and property as an int.
        if (core != null && core.IsGuildBoss && pet.IsPlayer) {
            var m = core.modeGuildBoss;
            foreach (var buff in m. GetRaidBuffs< RaidAbility>()) {
                if (buff is RaidAbility.Attack) {
                    atk_b += buff.GetAddon(atk, clan.ID, (int)property);
                }

                if (buff is RaidAbility.RHP) {
                    rhp_b += buff.GetAddon(atk, clan.ID, (int)property);
                }
            }
        }

        

        // Attack is floored and never below 1; for example, 120.7 plus -200 shows 1.
        int attack = Mathf.FloorToInt(Mathf.Max(atk_a + atk_b,1));

        AttackLabel.text = hideAbility ? hideText : attack.ToString();
        // Red when the buff part is negative, white when zero and green when positive; the same
        // rule is used for recovery and defense below.
        switch (atk_b.CompareTo(0f))
        {
            case -1:
                AttackLabel.color = (Color.red);
                break;
            case 0:
                AttackLabel.color = (Color.white);
                break;
            case 1:
                AttackLabel.color = (Color.green);
                break;
        }

        int max_hp = Mathf.FloorToInt(pet.GetMaxHP());
        // Displayed HP is floored and clamped at 0.
        int hp = Mathf.Max(Mathf.FloorToInt(pet.GetHP()),0);
        HPLabel.text = hideAbility ? hideText : hp.ToString();
        HPLabel.color = Color.white;

        // Recovery is floored and never shown below 0.
        int revHp = Mathf.FloorToInt(Mathf.Max(rhp_a + rhp_b,0));
        RHPLabel.text = hideAbility ? hideText : revHp.ToString();
        switch (rhp_b.CompareTo(0f))
        {
            case -1:
                RHPLabel.color = (Color.red);
                break;
            case 0:
                RHPLabel.color = (Color.white);
                break;
            case 1:
                RHPLabel.color = (Color.green);
                break;
        }

        DefenseRateLabel.text = hideAbility ? hideText : def.ToString("0.00") + "%";
        switch (def.CompareTo(0))
        {
            case -1:
                DefenseRateLabel.color = (Color.red);
                break;
            case 0:
                DefenseRateLabel.color = (Color.white);
                break;
            case 1:
                DefenseRateLabel.color = (Color.green);
                break;
        }
        //是敵人不需箭頭
        if (pet.IsEnemy || isInMainScene)
        {
            _arrowSprite.gameObject.SetActive(false);
        }
        else if (_arrowSprite != null)
        {
            _arrowSprite.gameObject.SetActive(true);
            Vector3 pos = Vector3.zero;
            // Coop layouts handle seats 0 to 3 and others 0 to 4; any other seat leaves the arrow
            // at the origin.
            if (battle.IsCoopBattle)
            {
                switch (seat)
                {
                    case 0:
                        pos = new Vector3(-256f, -240f, 0f);
                        break;
                    case 1:
                        pos = new Vector3(-77f, -240f, 0f);
                        break;
                    case 2:
                        pos = new Vector3(24f, -240f, 0f);
                        break;
                    case 3:
                        pos = new Vector3(125f, -240f, 0f);
                        break;
                }
            }
            else
            {
                switch (seat)
                {
                    case 0:
                        pos = new Vector3(-268f, -240f, 0f);
                        break;
                    case 1:
                        pos = new Vector3(-169f, -240f, 0f);
                        break;
                    case 2:
                        pos = new Vector3(-70f, -240f, 0f);
                        break;
                    case 3:
                        pos = new Vector3(29f, -240f, 0f);
                        break;
                    case 4:
                        pos = new Vector3(128f, -240f, 0f);
                        break;
                }
            }
            _arrowSprite.transform.localPosition = pos;
        }

        //以下 buff顯示清單

        for(int i=0; i<BuffView.transform.childCount; i++)
        {
            // Destroy is deferred to the end of the frame, so childCount does not shrink during
            // the loop; DetachChildren then removes the old rows from the view at once.
            var child = BuffView.transform.GetChild(i);
            child.gameObject.SetActive(false);
            Destroy(child.gameObject);
        }
        BuffView.transform.DetachChildren();

        // A 2x2 anchor widget at the top center of the scroll view acts as the parent of all rows.
        var buf = new GameObject("Buff Group");
        var bt = buf.transform;
        bt.parent = BuffView.transform;
        bt.Reset();

        UIWidget bg = buf.AddComponent<UIWidget>();
        bg.height = 2;
        bg.width = 2;

        bg.SetAnchor(BuffView.transform);
        bg.leftAnchor.Set(0.5f, -1);
        bg.rightAnchor.Set(0.5f, 1);
        bg.bottomAnchor.Set(1, -2f);
        bg.topAnchor.Set(1, 0);

        // Anchors update only on enable, so ResetAndUpdateAnchors applies them now.
        bg.updateAnchors = UIRect.AnchorUpdate.OnEnable;
        bg.ResetAndUpdateAnchors();

        float height = 0;


        Transform backTransform = null;
        foreach (var buff in pet.GetAllBuffs<Status_Buff>())
        {
            // Only buffs flagged showOnDetail that have a non-null description get a row.
            if (buff.showOnDetail)
            {
                if (buff.GetDescription() == null)
                {
                    continue;
                }

                var go = GameObject.Instantiate(_buffStatusCellPrefab) as GameObject;
                go.transform.parent = bt;
                go.transform.Reset();
                go.transform.localPosition = new Vector3(0, height, 0);
                // Rows step down by 85 units; the third row starts at y -170.
                height -= 85;


                BuffDetailCell cell = go.GetComponent<BuffDetailCell>();
                cell.Set(buff);


                // Each row after the first anchors its top to the previous row's back widget.
                if(backTransform != null)
                    cell.widget.topAnchor.Set(backTransform, 0,0);
                cell.widget.UpdateAnchors();
                backTransform = cell.back.transform;
            }
        }

        // The collider stays enabled only if at least one row was created.
        BuffBox.enabled = backTransform != null;

        // Resets the bar and the scroll position to the start of the rebuilt list.
        BuffBar.value = 0;
        BuffView.ResetScrollView();

        BuffBar.ForceUpdate();
    }
    
    public void Close()
    {
        if(core!=null)
            core.CloseDetailPopup();
    }
}
