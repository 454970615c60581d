using System.Reflection;
using Xunit;

namespace Game.Tests
{
	// Which rune drops next onto the board (BlockBalancer, drawing from the game's RandomTable).
	public class BlockBalancerTests
	{
		// A balancer whose push-block draws are the given rolls, by draw number.
		static BlockBalancer Balancer(params (int at, int roll)[] rolls)
		{
			var table = new int[2048];
			foreach (var r in rolls)
				table[r.at] = r.roll;
			var rand = new RandomTable("board");
			rand.preRand[RandomTable.RT_KEY_PUSHBLOCK] = table;
			return new BlockBalancer { rand = rand };
		}

		static int Next(BlockBalancer balancer, string which)
		{
			return (int)typeof(BlockBalancer).GetMethod(which, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(balancer, new object[] { null });
		}

		[Fact]
		public void Colours_dropped_less_often_get_wider_ranges()
		{
			Config.balanceBlocks = true;
			var balancer = Balancer((10, 33));
			balancer.weights = new[] { 4, 3, 2, 1 };
			balancer.dropBase = 10;

			// Bounds 7, 15, 24, 34: roll 33 falls to the least dropped colour (plain ranges: 33 % 4 = 1).
			Assert.Equal(3, Next(balancer, "NextBase"));
			Assert.Equal(new[] { 4, 3, 2, 2 }, balancer.weights);
			Assert.Equal(11, balancer.dropBase);
		}

		[Fact]
		public void Special_drops_are_the_first_level_of_line_bomb_or_thunder()
		{
			Config.balanceBlocks = false;
			var balancer = Balancer((0, 0), (1, 1), (2, 5));

			Assert.Equal((int)BlockType.MATCHED_1LINE, Next(balancer, "NextSpecial"));
			Assert.Equal((int)BlockType.MATCHED_BOMB1, Next(balancer, "NextSpecial"));
			Assert.Equal((int)BlockType.MATCHED_THUNDER1, Next(balancer, "NextSpecial"));
		}
	}
}
