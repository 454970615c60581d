using System.Globalization;
using SimpleJSON;
using Xunit;

namespace Game.Tests
{
	// A round of a battle as the BattleWriter family records it, read back and checked by
	// BattleRoundReader. Player pet P1 (1000 hp, attack 100, takes red runes) clears 2 red + 1 blue,
	// then 4 red, then 5 red in move "0" and hits enemy pet E1 (500 hp; E2, 500 hp, stands by); a
	// trap takes 100 from the player's team and a heal gives 50 back, so the player's team ends at
	// 950. Reported hp may be off by 100, charges by 2.
	public class BattleRecordTests
	{
		// Charge of those clears, combo indices 2, 3, 3 at 0.1 a combo, 0.25 a rune over three:
		// 100*2/3*1.1 + 100*1.25*1.2 + 100*1.5*1.2 = 73.33 + 150 + 180.
		const float Charge = 403.3f;

		static JSONNode Ability(float hp)
		{
			var list = new JSONArray();
			list.Add(new JSONData(hp.ToString("0.0##", CultureInfo.InvariantCulture)));
			list.Add(new JSONData("100.0"));
			list.Add(new JSONData("10.0"));
			return list;
		}

		// Pets by serial as BattlePetWriter writes them: [hp, atk, rhp] lists, runes taken, charge.
		static JSONNode Pets(float charged, params (string serial, int max, float hp)[] pets)
		{
			var team = JSON.Parse("{}");
			foreach (var p in pets)
			{
				var pet = JSON.Parse("{\"p\":1,\"c\":1,\"accept\":[1]}");
				pet["base"] = Ability(p.max);
				pet["last"] = Ability(p.hp);
				pet["curr"] = Ability(p.hp);
				pet["charger"] = new JSONData(charged);
				team[p.serial] = pet;
			}
			return team;
		}

		static JSONNode Team(int max, int next, JSONNode before, JSONNode after)
		{
			var team = new BattleTeamWriter(null);
			team.@base.hp = team.@base.max = team.last.hp = team.last.max = team.next.max = max;
			team.next.hp = next;
			team.before = before;
			JSONNode node = team.Write();
			// The pets after the round, which BattlePetWriter writes from the live pets.
			node["team"]["after"] = after;
			return node;
		}

		static JSONNode Round(float charged, int e1Left, BattleHitWriter.Hit hit, int isSkill = 0, bool pvp = false)
		{
			Config.blockDamageOver3 = 0.25f;
			Config.comboDamageMultiple = 0.1f;

			var counter = new BlockCounter();
			counter.records.Add(new BlockCounter.CountSet { r = 2, b = 1 });
			counter.records.Add(new BlockCounter.CountSet { r = 4 });
			counter.records.Add(new BlockCounter.CountSet { r = 5 });
			var blocks = new BattleBlocksWriter();
			blocks.round["0"] = new BattleBlocksWriter.BlocksWriter { record = counter, lastOnly = false }.Write();

			var attack = new BattleHitWriter.Attack { serial = "P1", charger = charged, isSkill = isSkill };
			attack.hits.Add(hit);
			var hits = new BattleHitWriter();
			hits.list.Add(attack);
			var traps = new BattleTrapsWriter();
			traps.Hit("thorn", 100);
			var heal = new BattleHealWriter();
			heal.player.Add(50);

			var round = JSON.Parse("{}");
			round["isPVP"] = new JSONData(pvp);
			round["player"] = Team(1000, 950, Pets(0f, ("P1", 1000, 1000)), Pets(charged, ("P1", 1000, 950)));
			round["enemy"] = Team(1000, e1Left + 500, Pets(0f, ("E1", 500, 500), ("E2", 500, 500)),
				Pets(0f, ("E1", 500, e1Left), ("E2", 500, 500)));
			round["blocks"] = blocks.Write();
			round["traps"] = traps.Write();
			round["hits"] = hits.Write();
			round["heal"] = heal.Write();
			return round;
		}

		static BattleValidation.ErrorCode Validate(JSONNode round)
		{
			var reader = new BattleRoundReader();
			reader.Read(JSON.Parse(round.ToString()));
			return reader.Validation();
		}

		// 350 critical at x2 is 700, of which only E1's 500 hp counts.
		static BattleHitWriter.Hit Kill()
		{
			return new BattleHitWriter.Hit { who = "E1", damage = 350, critMultiplier = 2f, isCrit = 1 };
		}

		[Fact]
		public void A_recorded_round_that_matches_the_rules_passes()
		{
			Assert.Equal(BattleValidation.ErrorCode.Passed, Validate(Round(Charge, 0, Kill())));
		}

		[Fact]
		public void Keep_combo_carries_the_last_moves_clears_and_the_extra_multiplier_adds()
		{
			var round = Round(Charge + 190f, 0, Kill());
			var counter = new BlockCounter();
			counter.records.Add(new BlockCounter.CountSet { r = 3 });
			round["blocks"]["destroy"]["1"] = new BattleBlocksWriter.BlocksWriter { record = counter, lastOnly = false }.Write();
			round["keepCombo"] = JSON.Parse("[{\"1\":\"true\"}]");
			round["extraComboMultiplier"] = JSON.Parse("[{\"1\":\"0.2\"}]");

			// One clear of 3 in move "1" counts as combo 1 + 3 at 0.1 + 0.2: 100 * (1 + 3 * 0.3) = 190.
			Assert.Equal(BattleValidation.ErrorCode.Passed, Validate(round));
		}

		[Fact]
		public void A_blocked_hit_is_reduced_and_a_false_enemy_hp_is_flagged()
		{
			var hit = new BattleHitWriter.Hit { who = "E1", damage = 400, blockPercent = 0.25f, isBlock = 1 };

			Assert.Equal(BattleValidation.ErrorCode.Passed, Validate(Round(Charge, 200, hit)));
			Assert.Equal(BattleValidation.ErrorCode.EnemyLeftDoubt, Validate(Round(Charge, 0, hit)));
		}

		[Fact]
		public void An_uncharged_normal_attack_is_flagged_but_a_skill_may_attack_uncharged()
		{
			var normal = Round(0f, 0, Kill(), isSkill: 0);
			var skill = Round(0f, 0, Kill(), isSkill: 1);
			normal["blocks"] = JSON.Parse("{}");
			skill["blocks"] = JSON.Parse("{}");

			Assert.Equal(BattleValidation.ErrorCode.AttackPetError, Validate(normal));
			Assert.Equal(BattleValidation.ErrorCode.Passed, Validate(skill));
		}

		[Fact]
		public void In_pvp_hits_and_enemy_heals_count_against_the_enemy_teams_hp()
		{
			// 1000 - 500 + 200: no per-pet bookkeeping, the enemy team's heals are added back.
			var round = Round(Charge, 200, new BattleHitWriter.Hit { who = "E1", damage = 500 }, pvp: true);
			round["heal"]["e"] = JSON.Parse("[200]");

			Assert.Equal(BattleValidation.ErrorCode.Passed, Validate(round));
		}
	}
}
