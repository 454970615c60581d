using System.Linq;
using System.Text.RegularExpressions;
using GameEngine_Pet;
using GameEngine_Pet.Skill;
using Xunit;

// The battle's rules that play on the board: a god's skill ball, a critical hit, an enemy's death
// runes and a pet's rune swap, in the clock tower's Moonlight trial (battle 98011).
[Collection("Host")]
public class BattleRulesTests : System.IDisposable
{
	readonly HostFixture host;

	public BattleRulesTests(HostFixture host)
	{
		this.host = host;
	}

	public void Dispose()
	{
		host.CheckNoExceptions();
	}

	static string[] Cells(string screen, string type)
	{
		return Regex.Matches(screen, @"block (\d,\d): " + type + "\n").Select(m => m.Groups[1].Value).ToArray();
	}

	// Blocks link when they are of one colour, with items of one kind (a type's tens); a death
	// rune links with none.
	static bool Links(BlockType[] types)
	{
		return types.Where(t => t <= BlockType.COLOR_YELLOW).Distinct().Count() == 1 && !types.Contains(BlockType.COLOR_SWITCHER) && !types.Contains(BlockType.DEATH_BLOCK)
			&& types.Where(t => t > BlockType.COLOR_YELLOW).Select(t => (int)t / 10 % 10).Distinct().Count() <= 1;
	}

	// A move as the README's hand play makes it: three touching cells that link, of the colour
	// asked for where there are some, with the fewest items, else with the most (the items that
	// links leave in the refill go, so the board does not fill with them; odd columns sit half a
	// block higher).
	static string Move(string screen, BlockType colour)
	{
		var board = Regex.Matches(screen, @"block (\d),(\d): (\w+)").ToDictionary(m => (int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value)), m => System.Enum.Parse<BlockType>(m.Groups[3].Value));
		System.Func<(int x, int y), (int, int)[]> touching = c => new[] { (c.x, c.y - 1), (c.x, c.y + 1), (c.x - 1, c.y), (c.x - 1, c.x % 2 == 1 ? c.y - 1 : c.y + 1), (c.x + 1, c.y), (c.x + 1, c.x % 2 == 1 ? c.y - 1 : c.y + 1) };
		var link = board.Keys.SelectMany(a => touching(a).SelectMany(b => touching(b).Select(c => new[] { a, b, c })))
			.Where(cells => cells[2] != cells[0] && cells.All(board.ContainsKey) && Links(cells.Select(c => board[c]).ToArray()))
			.OrderBy(cells => cells.Any(c => board[c] == colour) ? 0 : 1).ThenBy(cells => (cells.Any(c => board[c] == colour) ? 1 : -1) * cells.Count(c => board[c] > BlockType.COLOR_YELLOW)).FirstOrDefault();
		if (link != null)
			Host.Run("drag " + string.Join(" ", link.Select(c => c.Item1 + "," + c.Item2)));
		return Playable();
	}

	// The board once the game has it ready for a move again, or the result page: its move count back
	// (0 while a move and the enemy's turn play), playing, no refill running, and the round's flow
	// settled, the mark by which the game's own auto battle links (_petCanCastSkill, set by
	// CanCastSkillWithDelay 2.6 s after a round starts).
	// The damage numbers shown meanwhile are kept, the critical ones (their label's crit mark) apart.
	static readonly System.Collections.Generic.HashSet<string> Damage = new System.Collections.Generic.HashSet<string>(), Critical = new System.Collections.Generic.HashSet<string>();
	static readonly System.Reflection.FieldInfo Settled = typeof(CoreGameSystem).GetField("_petCanCastSkill", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

	static string Playable()
	{
		CoreGameSystem core = UnityEngine.Object.FindObjectOfType<CoreGameSystem>();
		Damage.Clear();
		Critical.Clear();
		for (int i = 0; i < 40; i++)
		{
			Host.Run("wait 0.5");
			foreach (FlyDamage d in UnityEngine.Object.FindObjectsOfType<FlyDamage>())
				(d.isCritical ? Critical : Damage).Add(d.label.text);
			string shown = Host.Show();
			if (shown.Contains("label addCoinsLabel:") || shown.Contains("label _moveCountLabel: 1") && core._gameState == GameState.GAME_PLAYING && core.coRefillBlocks == null && (bool)Settled.GetValue(core)) return shown;
		}
		return Host.Show();
	}

	// The clock tower's Moonlight trial, its battle started with the helper Aki: the board.
	static string Moonlight()
	{
		Host.Run("wait 3");
		Host.Run("call pageMain ClockTower_OnClick");
		HostFixture.WaitFor("label StageNameLabel: Moonlight trial", 10f);
		Host.Run("wait 3");
		Host.Run("call \"0.Moonlight trial\" OnSelected");
		HostFixture.WaitFor("label NameLabel: Moonlight gate", 10f);
		Host.Run("call battle0 OnCellSelected");
		HostFixture.WaitFor("label needAPLabel: 4", 5f);
		Host.Run("call StageDetailPopup BattleButtonClick");
		HostFixture.WaitFor("label lb_petName: Helper Aki", 10f);
		Host.Run("call Friend_0 FriendSelected");
		HostFixture.WaitFor("label lb_battle: team_battle", 10f);
		Host.Run("call prefabTeamEditor(Clone) btnBattleClicked");
		return HostFixture.WaitFor("label turnLabel: 1", 20f);
	}

	// Every cell holds a block of its own position, and the board holds no other: no hole.
	static void Whole(CoreGameSystem core)
	{
		Assert.Equal(35, core.groupBlocks.transform.childCount);
		for (int x = 0; x < 7; x++)
			for (int y = 0; y < 5; y++)
				Assert.True(core._tiles[x, y] != null && core._tiles[x, y].x == x && core._tiles[x, y].y == y, "hole at " + x + "," + y);
	}

	// The board's own changes between moves leave no hole: the round's combo items when an index is
	// drawn twice (GenItemByCombo), the enemy's turn, which waits for its Grave curse's late swap, the
	// curse's swap, half a second late, when a rune it picked
	// was turned into an item first or a link held by the finger holds a rune it turns, and a refill
	// that ends no move (a death rune purified: DestroyThisBlock, then FillBlocks(false)) ends, so
	// that the next link's refill runs.
	[Fact]
	public void The_boards_items_a_late_curse_and_a_refill_that_ends_no_move_leave_no_hole()
	{
		host.MainPage();
		try
		{
			Moonlight();
			Playable();
			CoreGameSystem core = UnityEngine.Object.FindObjectOfType<CoreGameSystem>();

			// A combo that draws one block index twice (one item a combo above the first).
			int basic = core.blocks.GetBasic(35, false).Count, round = core.Mode.roundTotal;
			int items = Enumerable.Range(2, 30).First(n => Enumerable.Range(0, n).Select(i => System.Math.Abs((round + i * 271) ^ 30583) % basic).Distinct().Count() < n);
			core.modeLinkGame.combo.Value = items + 1;
			typeof(CoreGameSystem).GetMethod("GenItemByCombo", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(core, null);
			Whole(core);

			// The enemy's skill turn (its Grave curse) ends only once its late swap has turned the runes.
			Pet enemy = UnityEngine.Object.FindObjectsOfType<Pet>().First(p => p.IsEnemy);
			var turn = (System.Collections.IEnumerator)typeof(CoreGameSystem).GetMethod("AttackTurnSkill", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(core, new object[] { enemy });
			bool over = false;
			System.Collections.IEnumerator Turn()
			{
				yield return core.StartCoroutine(turn);
				over = true;
			}
			core.StartCoroutine(Turn());
			for (int i = 0; i < 30 && !over; i++)
				Host.Run("wait 0.1");
			Assert.True(over);
			Assert.NotEmpty(core._tiles.Cast<Block>().Where(b => b.isDeath()));
			Playable();
			Whole(core);

			var yellow = core._tiles.Cast<Block>().Where(b => b._type == (int)BlockType.COLOR_YELLOW).ToList();
			int dead = core._tiles.Cast<Block>().Count(b => b.isDeath());
			Block first = yellow[0];
			Assert.True(core.SC_RuneSwapAuto(enemy, yellow.ToList(), yellow.Count, BlockType.DEATH_BLOCK));
			core.replaceWithSpecialBlockType(BlockType.MATCHED_BOMB1, first);
			Block item = core._tiles[first.x, first.y];
			Host.Run("wait 2");
			Assert.Same(item, core._tiles[item.x, item.y]);
			Assert.Equal(dead + yellow.Count - 1, core._tiles.Cast<Block>().Count(b => b.isDeath()));
			Whole(core);

			// A link held by the finger when the curse turns one of its runes: the turned rune drops out.
			var link = typeof(CoreGameSystem).GetField("_stackBlock", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			var held = core._tiles.Cast<Block>().Where(b => b.isBaseBlock()).Take(3).ToList();
			link.SetValue(core, held.ToList());
			core.replaceWithBlock(core.pushNewSpecialBlockObjectForType(BlockType.DEATH_BLOCK), held[0]);
			Block death = core._tiles[held[0].x, held[0].y];
			((GameSystem_LinkMatch)core).DestroySelectedBlocks();
			Playable();
			Assert.Same(death, core._tiles[death.x, death.y]);
			Whole(core);

			((EnemyBlock)core._tiles.Cast<Block>().First(b => b.isDeath())).DestroyThisBlock();
			core.FillBlocks(false);
			Host.Run("wait 2");
			Assert.Null(core.coRefillBlocks);
			Whole(core);
		}
		finally
		{
			MainGameController.RunningGame.RestorePageActionEnd();
			host.MainPage();
			Host.Run("wait 3");
		}
	}

	// Team 1 as the test sets it in memory: god 2001 with its active skill (Sun flare) and pet 3
	// (1003) with a swap skill that the player aims and a crit buff (Rune shift); both undone after.
	[Fact]
	public void A_gods_skill_a_critical_hit_death_runes_and_a_rune_swap_play_to_the_battles_end()
	{
		host.MainPage();
		PlayerData me = MainGameController.RunningGame.playerInfo;
		PlayerBattleTeam team = me.battleTeams[0];
		var god = new GodSerializedData(SimpleJSON.JSON.Parse(@"{""pet_god_id"": ""2001"", ""user_id"": ""10001"", ""level"": 5, ""star_id"": 1, ""active_skills_id"": ""12001""}"));
		PetSerializedData_v2 pet = me.PetList["3"];
		var shift = new SkillInfo_v2(PetSerializedData_v2.SkillFromFile(12002, pet.starId), pet.starId) { PetSkillType = SkillType.Active };
		team.GodList.Add(god);
		pet.ActiveSkills.Insert(0, shift);
		try
		{
			string screen = Moonlight();
			Assert.NotNull(HostFixture.LastSent("/api/battle/battle_start/98011"));
			Assert.Contains("label label: 7532/7532", screen);  // the team with Aki and the god's share
			CoreGameSystem core = UnityEngine.Object.FindObjectOfType<CoreGameSystem>();
			PrimarySkillBranch ball = core.godball.primaryBranch;
			Assert.Equal("Sun flare", ball.ballTips.name.text);

			// The enemy's skill turns (every second) cast Grave curse: yellow runes become death runes.
			for (int move = 0; move < 6 && Cells(screen, "DEATH_BLOCK").Length == 0; move++)
				screen = Move(screen, BlockType.COLOR_RED);
			Assert.NotEmpty(Cells(screen, "DEATH_BLOCK"));
			// Pet 3's swap: its prompt, then the tip with the runes left to aim; each tap turns one red.
			screen = Playable();
			Host.Run("call 1003 iconClicked");
			Assert.Contains("label _name: Rune shift\n", HostFixture.WaitFor("label _name: Rune shift", 5f));
			Host.Run("call SkillAlert OnClick_Launch");
			screen = HostFixture.WaitFor("label _countLabel: x 2", 5f);
			var aimed = new System.Collections.Generic.List<string>();
			foreach (string cell in Cells(screen, "COLOR_(BLUE|YELLOW)"))  // the green ones kept for the next step's link
			{
				Host.Run("drag " + cell);
				Host.Run("wait 1");
				string tip = Host.Show();
				if (!tip.Contains("label _countLabel: x " + (2 - aimed.Count))) aimed.Add(cell);  // taken
				if (aimed.Count == 1) Assert.Contains("label _countLabel: x 1", tip);
				if (aimed.Count == 2) break;
			}
			screen = Playable();
			Assert.DoesNotContain("_countLabel", screen);
			Assert.Equal(new[] { "COLOR_RED", "COLOR_RED" }, aimed.Select(c => Regex.Match(screen, "block " + c + ": (\\w+)").Groups[1].Value));
			// The skill's crit buff: pet 3's next attack (a green link: its hit the enemy's only one)
			// is a critical hit, and the turn goes on.
			for (int move = 0; move < 12 && Critical.Count == 0; move++)
				screen = Move(screen, BlockType.COLOR_GREEN);
			Assert.NotEmpty(Critical);
			Assert.Contains("label _moveCountLabel: 1", screen);

			// The god's ball fills from 3 red and 3 blue runes taken; pressed, it shows them met.
			for (int move = 0; move < 30 && !ball.isReady; move++)
				screen = Move(screen, ball.runeR < 3 ? BlockType.COLOR_RED : BlockType.COLOR_BLUE);
			Host.Run("call godball OnPress");
			Host.Run("wait 1");
			Assert.Equal("[A8FC09FF]3[-]/3", ball.ballTips.runeR.text);
			Assert.Equal("[A8FC09FF]3[-]/3", ball.ballTips.runeB.text);
			Host.Run("call godball OnRelease");
			// Its swipe casts Sun flare: 800 (the god's 400 attack twice), and the ball empties.
			Host.Run("call GameSystem OnTriggerPrimarySkill godball");
			screen = Playable();
			Assert.Contains("800", Damage);
			Assert.False(ball.isReady);
			// After the cast the team's icons show again, with their skill turns, and pet 3's skill
			// casts again: its aim's tip.
			Assert.Contains("label _skillCDLabel: 0", screen);
			Host.Run("call 1003 iconClicked");
			HostFixture.WaitFor("label _name: Rune shift", 5f);
			Host.Run("call SkillAlert OnClick_Launch");
			screen = HostFixture.WaitFor("label _countLabel: x 2", 5f);
			Assert.Contains("label _countLabel: x 2", screen);
			foreach (string cell in Cells(screen, "COLOR_(BLUE|GREEN|YELLOW)").Take(4))  // aimed on the board as the cast left it
			{
				Host.Run("drag " + cell);
				Host.Run("wait 1");
			}
			Assert.DoesNotContain("_countLabel", Playable());

			// The battle goes on to its end: quit from its pause page (the enemy holds out), battle_end
			// and the result page.
			Host.Run("call GameSystem OnPauseTapped");
			HostFixture.WaitFor("label missionWave: 1/1", 5f);
			Host.Run("call _pausePageObj OnQuitTapped");
			HostFixture.WaitFor("label StageNameLabel: Moonlight gate", 20f);
			Assert.Contains("label addCoinsLabel: + 150", HostFixture.WaitFor("label addCoinsLabel: + 150", 5f));
			Assert.NotNull(HostFixture.LastSent("/api/battle/battle_end/98011"));
			Host.Run("wait 3");
			Host.Run("call prefabResultPage(Clone) OnConfirmClicked");
			Assert.Contains("button tabDaily", HostFixture.WaitFor("label playerName:", 30f));  // back on the clock tower
		}
		finally
		{
			team.GodList.Remove(god);
			pet.ActiveSkills.Remove(shift);
			MainGameController.RunningGame.RestorePageActionEnd();  // a battle left unfinished keeps the way back
			host.MainPage();
			Host.Run("wait 3");  // its background calls answered before the next test's main page
		}
	}
}
