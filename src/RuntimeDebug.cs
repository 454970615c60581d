/*
 * Runs an in-game debug panel that can place chosen blocks on the puzzle board and send cheat
 * commands to the game system. Start decides once whether the panel may be used: the config flag,
 * the editor, or quick test mode. OnClick_Debug then flips isDebug, and Update shows or hides the
 * panel objects from that flag every frame. The palette buttons store a choice in blockSelect,
 * which both Update and OnClick_Block read. Board-cell clicks build a block of that kind and put
 * it in the clicked tile. The remaining handlers find the "GameSystem" object and pass a value to
 * its CoreGameSystem through SendMessage.
 */
using UnityEngine;

public class RuntimeDebug : MonoBehaviour
{
    /// <summary>
    /// None = 0 is the "nothing chosen" state and the default of an unset blockSelect. While it
    /// holds, the selection marker stays hidden and board clicks place nothing.
    /// </summary>
    public enum BlockSelect
    {
        None = 0,
        Fire,
        Water,
        Wood,
        Light,
        Line1,
        Line2,
        Line3,
        Bomb1,
        Bomb2,
        Bomb3,
        Bolt1,
        Bolt2,
        Bolt3,
        Heal1,
        Heal2,
        Heal3,
    };

    /// <summary>
    /// Flipped only through OnClick_Debug and read by Update each frame to show or hide the whole
    /// panel.
    /// </summary>
    public bool isDebug;
    /// <summary>
    /// Written by OnClick_BlockSelect. Update uses it to position the marker, and OnClick_Block
    /// uses it to decide which block to create.
    /// </summary>
    public BlockSelect blockSelect;

    public GameObject openButton;

    public GameObject BlocksGrid;

    /// <summary>
    /// These sprites are used only for their transform positions, as anchor points for the
    /// selection marker. Each must sit on the palette button of the matching enum member.
    /// </summary>
    public UISprite blockFire;
    public UISprite blockWater;
    public UISprite blockWood;
    public UISprite blockLight;
    public UISprite blockLine1;
    public UISprite blockLine2;
    public UISprite blockLine3;
    public UISprite blockBomb1;
    public UISprite blockBomb2;
    public UISprite blockBomb3;
    public UISprite blockBolt1;
    public UISprite blockBolt2;
    public UISprite blockBolt3;
    public UISprite blockHeal1;
    public UISprite blockHeal2;
    public UISprite blockHeal3;

    /// <summary>
    /// The marker that Update moves onto the chosen palette sprite.
    /// </summary>
    public GameObject selection;

    public GameObject board;

    /// <summary>
    /// Command groups that are shown only while the panel is open.
    /// </summary>
    public GameObject cmdHP;
    public GameObject cmdSkill;
    public GameObject cmdGod;


    /// <summary>
    /// Each step below can only widen the result: the editor forces it on, and quick test mode is
    /// OR-ed in. For example, a config flag of false in a build with quick_test_mode true still
    /// enables the panel.
    /// </summary>
    void Start()
    {
        //選択可能にする
        enabled = Config.RuntimeDebug;

        //エディタ上では選択可能
        if (Application.isEditor)
            enabled = true;

        // 高速モードなら選択可能
        enabled |= MainGameController.RunningGame.quick_test_mode;

        // When enabled stays false, Unity never calls Update, so the panel objects keep their
        // scene state. The open button is activated here only, never deactivated.
        if (enabled)
        {
            openButton.SetActive(true);
        }
    }


    // Update is called once per frame
    void Update()
    {
        // All six objects follow isDebug every frame, so closing the panel hides them all again.
        BlocksGrid.SetActive(isDebug);
        selection.SetActive(isDebug);
        board.SetActive(isDebug);
        cmdHP.SetActive(isDebug);
        cmdSkill.SetActive(isDebug);
        cmdGod.SetActive(isDebug);

        if (isDebug)
        {
            // This call runs after the one above and overrides it, so the marker stays hidden
            // while the panel is open with nothing chosen.
            selection.SetActive(blockSelect != BlockSelect.None);
            // None has no case, so the marker keeps its last position. It is hidden in that state
            // anyway.
            switch (blockSelect)
            {
                case BlockSelect.Fire:
                    selection.transform.position = blockFire.transform.position;
                    break;
                case BlockSelect.Water:
                    selection.transform.position = blockWater.transform.position;
                    break;
                case BlockSelect.Wood:
                    selection.transform.position = blockWood.transform.position;
                    break;
                case BlockSelect.Light:
                    selection.transform.position = blockLight.transform.position;
                    break;
                case BlockSelect.Line1:
                    selection.transform.position = blockLine1.transform.position;
                    break;
                case BlockSelect.Line2:
                    selection.transform.position = blockLine2.transform.position;
                    break;
                case BlockSelect.Line3:
                    selection.transform.position = blockLine3.transform.position;
                    break;
                case BlockSelect.Bomb1:
                    selection.transform.position = blockBomb1.transform.position;
                    break;
                case BlockSelect.Bomb2:
                    selection.transform.position = blockBomb2.transform.position;
                    break;
                case BlockSelect.Bomb3:
                    selection.transform.position = blockBomb3.transform.position;
                    break;
                case BlockSelect.Bolt1:
                    selection.transform.position = blockBolt1.transform.position;
                    break;
                case BlockSelect.Bolt2:
                    selection.transform.position = blockBolt2.transform.position;
                    break;
                case BlockSelect.Bolt3:
                    selection.transform.position = blockBolt3.transform.position;
                    break;
                case BlockSelect.Heal1:
                    selection.transform.position = blockHeal1.transform.position;
                    break;
                case BlockSelect.Heal2:
                    selection.transform.position = blockHeal2.transform.position;
                    break;
                case BlockSelect.Heal3:
                    selection.transform.position = blockHeal3.transform.position;
                    break;
            }
        }
    }
    /// <summary>
    /// Button handlers can still be called on a disabled component, so enabled is checked here too.
    /// With enabled false the result is always false. With enabled true the flag flips: false to
    /// true, then back to false on the next press.
    /// </summary>
    public void OnClick_Debug()
    {
		// 選択可能かを見てからON/OFF
		isDebug = enabled && !isDebug;
    }

    /// <summary>
    /// Only stores the choice. The marker moves on the next Update, and the next board click uses
    /// it.
    /// </summary>
    public void OnClick_BlockSelect(BlockSelect select)
    {
        blockSelect = select;
    }
    // ボタン選択
    public void OnClick_BlockFire() { OnClick_BlockSelect(BlockSelect.Fire); }
    public void OnClick_BlockWater() { OnClick_BlockSelect(BlockSelect.Water); }
    public void OnClick_BlockWood() { OnClick_BlockSelect(BlockSelect.Wood); }
    public void OnClick_BlockLight() { OnClick_BlockSelect(BlockSelect.Light); }
    public void OnClick_BlockLine1() { OnClick_BlockSelect(BlockSelect.Line1); }
    public void OnClick_BlockLine2() { OnClick_BlockSelect(BlockSelect.Line2); }
    public void OnClick_BlockLine3() { OnClick_BlockSelect(BlockSelect.Line3); }
    public void OnClick_BlockBomb1() { OnClick_BlockSelect(BlockSelect.Bomb1); }
    public void OnClick_BlockBomb2() { OnClick_BlockSelect(BlockSelect.Bomb2); }
    public void OnClick_BlockBomb3() { OnClick_BlockSelect(BlockSelect.Bomb3); }
    public void OnClick_BlockBolt1() { OnClick_BlockSelect(BlockSelect.Bolt1); }
    public void OnClick_BlockBolt2() { OnClick_BlockSelect(BlockSelect.Bolt2); }
    public void OnClick_BlockBolt3() { OnClick_BlockSelect(BlockSelect.Bolt3); }
    public void OnClick_BlockHeal1() { OnClick_BlockSelect(BlockSelect.Heal1); }
    public void OnClick_BlockHeal2() { OnClick_BlockSelect(BlockSelect.Heal2); }
    public void OnClick_BlockHeal3() { OnClick_BlockSelect(BlockSelect.Heal3); }

    // ボタン置き換え
    public void OnClick_Block()
    {
        // The board system is looked up by object name on every click, not cached.
        GameSystem_LinkMatch sys = GameObject.Find("GameSystem").GetComponent<GameSystem_LinkMatch>();
        // Nothing happens unless a button is sending the current event, the board system was
        // found, and a block kind has been chosen.
        if (UIButton.current != null && sys != null && (blockSelect != BlockSelect.None))
        {
            // 無理矢理UIButtonのインデックスを引っ張ってくる
            string name = UIButton.current.name;
            // The cell coordinates come from the first two characters of the clicked button's
            // name, one digit each. For example, the name "34" gives x = 3 and y = 4. This allows
            // indices 0 to 9 only, and int.Parse throws if either character is not a digit.
            int x = int.Parse(name.Substring(0, 1));
            int y = int.Parse(name.Substring(1, 1));
            // The tile array is indexed [x, y] in the same order as the digits in the name.
            Block tile = sys._tiles[x, y];

            // ブロック生成
            GameObject obj;
            // The four colour kinds are created from a BlockType cast to int. The special kinds
            // are created with the group SBG_UNKNOWN. Every case then calls replaceWithBlock on
            // the clicked tile with the same arguments. After the switch, CheckAnyMove is started
            // as a coroutine on the board system, but only while noMoreMove is false.
            switch(blockSelect)
            {
                case BlockSelect.Fire:
                    obj = sys.pushNewColorBlock((int)(BlockType.COLOR_RED), true);
                    sys.replaceWithBlock(obj, tile, false, 0f, false);
                    break;

                case BlockSelect.Water:
                    obj = sys.pushNewColorBlock((int)(BlockType.COLOR_BLUE), true);
                    sys.replaceWithBlock(obj, tile, false, 0f, false);
                    break;

                case BlockSelect.Wood:
                    obj = sys.pushNewColorBlock((int)(BlockType.COLOR_GREEN), true);
                    sys.replaceWithBlock(obj, tile, false, 0f, false);
                    break;
                case BlockSelect.Light:
                    obj = sys.pushNewColorBlock((int)(BlockType.COLOR_YELLOW), true);
                    sys.replaceWithBlock(obj, tile, false, 0f, false);
                    break;
                case BlockSelect.Line1:
                    obj = sys.pushNewSpecialBlockObjectForType(BlockType.MATCHED_1LINE, BlockItemGroup.SBG_UNKNOWN, true);
                    sys.replaceWithBlock(obj, tile, false, 0f, false);
                    break;
                case BlockSelect.Line2:
                    obj = sys.pushNewSpecialBlockObjectForType(BlockType.MATCHED_2LINES, BlockItemGroup.SBG_UNKNOWN, true);
                    sys.replaceWithBlock(obj, tile, false, 0f, false);
                    break;
                case BlockSelect.Line3:
                    obj = sys.pushNewSpecialBlockObjectForType(BlockType.MATCHED_3LINES, BlockItemGroup.SBG_UNKNOWN, true);
                    sys.replaceWithBlock(obj, tile, false, 0f, false);
                    break;
                case BlockSelect.Bomb1:
                    obj = sys.pushNewSpecialBlockObjectForType(BlockType.MATCHED_BOMB1, BlockItemGroup.SBG_UNKNOWN, true);
                    sys.replaceWithBlock(obj, tile, false, 0f, false);
                    break;
                case BlockSelect.Bomb2:
                    obj = sys.pushNewSpecialBlockObjectForType(BlockType.MATCHED_BOMB2, BlockItemGroup.SBG_UNKNOWN, true);
                    sys.replaceWithBlock(obj, tile, false, 0f, false);
                    break;
                case BlockSelect.Bomb3:
                    obj = sys.pushNewSpecialBlockObjectForType(BlockType.MATCHED_BOMB3, BlockItemGroup.SBG_UNKNOWN, true);
                    sys.replaceWithBlock(obj, tile, false, 0f, false);
                    break;
                case BlockSelect.Bolt1:
                    obj = sys.pushNewSpecialBlockObjectForType(BlockType.MATCHED_THUNDER1, BlockItemGroup.SBG_UNKNOWN, true);
                    sys.replaceWithBlock(obj, tile, false, 0f, false);
                    break;
                case BlockSelect.Bolt2:
                    obj = sys.pushNewSpecialBlockObjectForType(BlockType.MATCHED_THUNDER2, BlockItemGroup.SBG_UNKNOWN, true);
                    sys.replaceWithBlock(obj, tile, false, 0f, false);
                    break;
                case BlockSelect.Bolt3:
                    obj = sys.pushNewSpecialBlockObjectForType(BlockType.MATCHED_THUNDER3, BlockItemGroup.SBG_UNKNOWN, true);
                    sys.replaceWithBlock(obj, tile, false, 0f, false);
                    break;
                case BlockSelect.Heal1:
                    obj = sys.pushNewSpecialBlockObjectForType(BlockType.MATCHED_HEAL1, BlockItemGroup.SBG_UNKNOWN, true);
                    sys.replaceWithBlock(obj, tile, false, 0f, false);
                    break;
                case BlockSelect.Heal2:
                    obj = sys.pushNewSpecialBlockObjectForType(BlockType.MATCHED_HEAL2, BlockItemGroup.SBG_UNKNOWN, true);
                    sys.replaceWithBlock(obj, tile, false, 0f, false);
                    break;
                case BlockSelect.Heal3:
                    obj = sys.pushNewSpecialBlockObjectForType(BlockType.MATCHED_HEAL3, BlockItemGroup.SBG_UNKNOWN, true);
                    sys.replaceWithBlock(obj, tile, false, 0f, false);
                    break;
            }

            // 移動可能チェック
            if (!sys.noMoreMove)
                sys.StartCoroutine(sys.CheckAnyMove(false));
        }
    }

    // 敵にダメージを与える
    public void OnClick_HPMax() {
		// SendMessage calls a method named OnClick_HP on every script attached to the GameSystem
		// object, not only on CoreGameSystem. With the default options, Unity logs an error if no
		// script has such a method. The argument here is the fraction 1.0.
		CoreGameSystem coreGame = GameObject.Find ("GameSystem").GetComponent<CoreGameSystem> ();
		if (coreGame != null) {
			coreGame.SendMessage ("OnClick_HP", 1.0f);
		}
    }
    /// <summary>
    /// Same message as above, with the fraction 0.5.
    /// </summary>
    public void OnClick_HPHalf() {
		CoreGameSystem coreGame = GameObject.Find ("GameSystem").GetComponent<CoreGameSystem> ();
		if (coreGame != null) {
			coreGame.SendMessage ("OnClick_HP", 0.5f);
		}
    }
    /// <summary>
    /// Same message with the fraction 0.01.
    /// </summary>
    public void OnClick_HP1() {
		CoreGameSystem coreGame = GameObject.Find ("GameSystem").GetComponent<CoreGameSystem> ();
		if (coreGame != null) {
			coreGame.SendMessage ("OnClick_HP", 0.01f);
		}
    }

    // 勝利
    public void OnClick_Win() {
		// Winning and losing share one message name and differ only by the bool argument: true
		// here.
		CoreGameSystem coreGame = GameObject.Find ("GameSystem").GetComponent<CoreGameSystem> ();
		if (coreGame != null) {
			coreGame.SendMessage ("OnClick_Win", true);
		}
    }

    /// <summary>
    /// Sends the same OnClick_Win message with false.
    /// </summary>
    public void OnClick_Lose() {
		CoreGameSystem coreGame = GameObject.Find ("GameSystem").GetComponent<CoreGameSystem> ();
		if (coreGame != null) {
			coreGame.SendMessage ("OnClick_Win", false);
		}
    }

    // 敵の討伐
    public void OnClick_KillEnemy() {
		// Forwards an enemy-kill command, passing true as the argument.
		CoreGameSystem coreGame = GameObject.Find ("GameSystem").GetComponent<CoreGameSystem> ();
		if (coreGame != null) {
			coreGame.SendMessage ("OnClick_KillEnemy", true);
		}
    }

    // 手数経過
    public void OnClick_EndRound() {
		// Forwards an end-of-round command, passing true as the argument.
		CoreGameSystem coreGame = GameObject.Find ("GameSystem").GetComponent<CoreGameSystem> ();
		if (coreGame != null) {
			coreGame.SendMessage ("OnClick_EndRound", true);
		}
    }

    // スキル値を減らす
    public void OnClick_SkillDec(int idx) {
		// Only this handler falls back to a second object name when "GameSystem" is missing.
		GameObject gameSys = GameObject.Find ("GameSystem");
		if (gameSys == null)
			gameSys = GameObject.Find ("This is a Demo scene");
		CoreGameSystem coreGame = gameSys.GetComponent<CoreGameSystem> ();
		if (coreGame != null) {
			// The index is zero-based: the Skill1Dec wrapper passes 0, and so on up to Skill5Dec,
			// which passes 4.
			coreGame.SendMessage ("OnClick_SkillDec", idx);
		}
    }
    // スキル値を減らす
    public void OnClick_Skill1Dec() { OnClick_SkillDec(0); }
    // スキル値を減らす
    public void OnClick_Skill2Dec() { OnClick_SkillDec(1); }
    // スキル値を減らす
    public void OnClick_Skill3Dec() { OnClick_SkillDec(2); }
    // スキル値を減らす
    public void OnClick_Skill4Dec() { OnClick_SkillDec(3); }
    // スキル値を減らす
    public void OnClick_Skill5Dec() { OnClick_SkillDec(4); }

    // 奥義値を減らす
    public void OnClick_GodSkillDec() {
		// The message is sent with no argument, so the receiving method must take no parameters or
		// an optional one.
		CoreGameSystem coreGame = GameObject.Find ("GameSystem").GetComponent<CoreGameSystem> ();
		if (coreGame != null) {
			coreGame.SendMessage ("OnClick_GodSkillDec");
		}
    }
    // 奥義値を減らす
    public void OnClick_GodSkill1Dec() { OnClick_GodSkillDec(); }
}
