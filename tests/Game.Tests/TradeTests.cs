using System.Linq;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class TradeTests
	{
		// A trader comes by the game's own clock; the player follows the message to him, clicks him
		// and trades flint for one of his goods, and the trader leaves.
		[Fact]
		public void TraderArrivesAndTrades()
		{
			Trader trader = openTradePanel();
			ResourceType bought = buy(1)[0];
			int boughtBefore = FarmingTests.count(bought.getId());
			int flintBefore = FarmingTests.count("flint");
			offerFlint(6);
			GameRun.click("OK");

			Assert.False(GameRun.shows("Trader stock"), GameRun.screen());
			Assert.Equal(boughtBefore + 1, FarmingTests.count(bought.getId()));
			Assert.Equal(flintBefore - 6, FarmingTests.count("flint"));
			Assert.True(trader.isDone());
			FarmingTests.fastUntil(() => trader.isDestroyed(), 5000, "the trader gone");
		}

		// The trader's goods cost their value plus his commission: an offer worth only their value
		// is refused, one worth the price is taken.
		[Fact]
		public void TraderWantsHisCommission()
		{
			Trader trader = openTradePanel();
			buy(2);
			offerFlint(2);
			Assert.True(GameRun.shows("Value: 3"), GameRun.screen());
			GameRun.click("OK");
			Assert.True(GameRun.shows("Trader stock"), "an offer under the price was taken");
			Assert.False(trader.isDone());

			offerFlint(1);
			GameRun.click("OK");
			Assert.False(GameRun.shows("Trader stock"), GameRun.screen());
			Assert.True(trader.isDone());
		}

		// Runs a new game at the fastest speed until the first trader arrives, follows the message
		// to him and clicks him.
		static Trader openTradePanel()
		{
			GameRun.start();
			GameRun.newGame();
			GameRun.key(KeyCode.Alpha4);
			FarmingTests.fastUntil(() => GameRun.shows("A trader has arrived"), 70000, "a trader");
			GameRun.click("A trader has arrived");
			Trader trader = EntityManager.CurrentInstance.getTypeEntities<Trader>().Cast<Trader>().First(t => t.getParentTrader() == null);
			FarmingTests.clickOn(trader);
			Assert.True(GameRun.shows("Trader stock"), GameRun.screen());
			return trader;
		}

		// Moves the given number of the trader's plain goods (worth 1 each, not flint) to his offer.
		static ResourceType[] buy(int amount)
		{
			Trader trader = EntityManager.CurrentInstance.getTypeEntities<Trader>().Cast<Trader>().First(t => t.getParentTrader() == null);
			EntityAmounts products = trader.getTradeProducts();
			ResourceType[] bought = Enumerable.Range(0, products.getEntryCount()).Select(i => products.getEntry(i))
				.Where(e => e.getEntityType() is ResourceType && e.getEntityType().getId() != "flint" && e.getEntityType().getTradeValue() == 1)
				.SelectMany(e => Enumerable.Repeat(e.getResourceType(), e.getAmount())).Take(amount).ToArray();
			Assert.Equal(amount, bought.Length);
			foreach(ResourceType resourceType in bought)
			{
				// The trader's stock is drawn first.
				GUIRecord record = GUI.Recorded.First(r => r.Kind == "Button" && r.Text != null && r.Text.EndsWith(resourceType.getIcon().name));
				Engine.click(record.Rect.center.x, record.Rect.center.y);
				GameRun.frames(3);
			}
			return bought;
		}

		static void offerFlint(int amount)
		{
			for(int i = 0; i < amount; i++)
			{
				// The settlement's stock is drawn last.
				GUIRecord record = GUI.Recorded.Last(r => r.Kind == "Button" && r.Text != null && r.Text.EndsWith("icon_flint"));
				Engine.click(record.Rect.center.x, record.Rect.center.y);
				GameRun.frames(3);
			}
		}
	}
}
