using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// A gem purchase from the gem shop on the main page (GemShopPage through NutakuPayKit) while the
	// Nutaku payment view answers unpaid: nothing is granted or collected.
	[Collection("Host")]
	public class PurchaseTests : System.IDisposable
	{
		readonly HostFixture host;

		public PurchaseTests(HostFixture host)
		{
			this.host = host;
		}

		[Fact]
		public void A_cancelled_payment_grants_no_gems_and_collects_nothing()
		{
			var player = MainGameController.RunningGame.playerInfo;
			int gems = player.GemsAmount, coins = player.CoinsAmount;
			int before;
			lock (GameServerStandIn.Requests)
			{
				before = GameServerStandIn.Requests.Count;
			}
			var log = new List<string>();
			Application.LogCallback record = (condition, stackTrace, type) => log.Add(condition);
			Application.logMessageReceived += record;
			try
			{
				var page = new GameObject("GemShop").AddComponent<GemShopPage>();
				var cell = new GameObject("GemCell").AddComponent<ShopItemCell>();
				// Its reward icon draws on its root and its pet icon, as the cell's prefab holds it.
				cell.rewardIcon.gameObject.AddComponent<UI2DSprite>();
				cell.rewardIcon.petIcon.gameObject.AddComponent<UISprite>();
				cell.payItem = new PayGems { id = 901, name = "Gems", price = 5f, gems = 300, isPayCash = true };
				page.OnBtnPurhcaseClicked(cell, null);
				Assert.True(page.isPurchase);
				Host.Run("wait 3");

				// The page's failure callback ran; its success callback would have recorded the item.
				Assert.False(page.isPurchase);
				Assert.DoesNotContain("901", ServerSettingManager.Instance.firstPurchaseGemRecord);
			}
			finally
			{
				Application.logMessageReceived -= record;
			}
			Assert.Contains("Payment Cancel", log);
			Assert.DoesNotContain("Payment success", log);
			Assert.Equal(gems, player.GemsAmount);
			Assert.Equal(coins, player.CoinsAmount);

			string[] paths;
			lock (GameServerStandIn.Requests)
			{
				paths = GameServerStandIn.Requests.Skip(before).Select(r => r.Path).ToArray();
			}
			Assert.Contains("/api/store/purchase_gem", paths);
			Assert.DoesNotContain("/api/iap/collect_transaction", paths);
		}

		public void Dispose()
		{
			host.CheckNoExceptions();
		}
	}
}
