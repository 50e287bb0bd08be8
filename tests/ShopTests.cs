/*
 * Drives the menu shops through the Play harness: gem packs paid by carrier billing, equipment
 * preview, purchase and equipping, power-ups, the lucky chest and the lucky spin page. Each test
 * starts the game at the menu on 12 gems and waits for the shop data to load. It then acts through
 * text commands and checks the rendered screen text, the stored preferences and standard output.
 * Gems reads the balance straight from the obscured preferences, so tests can check the local
 * count and overwrite it while the server keeps its own.
 */
using System;
using System.IO;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 14-18: gem shop, equipment shop, power-up shop, lucky chest, lucky spin.</summary>
public class ShopTests
{
	static int Gems => ObscuredPrefs.GetInt("premium_leagueofstrikers");

	/// <summary>What the game prints to standard output while the action runs.</summary>
	static string Output(Action<StringWriter> action)
	{
		// Standard output is restored with AutoFlush in finally, so a failing action does not
		// leave the console redirected for later tests.
		var output = new StringWriter();
		Console.SetOut(output);
		try { action(output); }
		finally { Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true }); }
		return output.ToString();
	}

	/// <summary>At the menu with the shop data (equipment and power-ups) loaded from the server.</summary>
	static Play Menu(string carrier = null)
	{
		Play play = new Play(carrier).Start().ToMenu();
		// Half a second lets the equipment and power-up lists arrive before the test clicks.
		play.Wait(0.5f);
		return play;
	}

	[Fact]
	public void GemShopListsPacksAndCarrierBillingLeavesThemUnpaid()
	{
		using Play play = Menu();
		play.Do("click BuyGems");
		Assert.Contains("[10_gem] Pouch of Gems Gems x 10 RM 1.00", play.Screen());
		Assert.Contains("[50_gem] Bag of Gems Gems x 50 RM 4.50", play.Screen());
		Assert.Contains("GemShopGems: 12", play.Screen());
		play.Do("click 50_gem");
		Assert.Contains("You are requesting to purchase 50 GEM(s) at RM 4.50, are you sure you want to continue?", play.Screen());
		play.Do("click ConfirmBuy");
		// By default carrier billing does not pay, so the confirm dialog closes and the balance
		// stays at 12.
		play.WaitFor("Payment was not completed by the carrier.");
		Assert.DoesNotContain("[ConfirmBuy]", play.Screen());
		Assert.Equal(12, Gems);
	}

	[Fact]
	public void PaidCarrierBillingAddsThePack()
	{
		using Play play = Menu();
		play.Server.BillingPays = true;
		play.Do("click Shop");
		// The Shop button opens the same gem shop, with up to two seconds allowed for the list.
		// The paid 10-gem pack takes 12 to 22 in both the stored count and the shop header.
		play.WaitFor("[10_gem]", 2);
		Assert.Contains("GemShopGems: 12", play.Screen());
		play.Do("click 10_gem");
		play.Do("click ConfirmBuy");
		play.WaitFor("Purchase successful!");
		Assert.Equal(22, Gems);
		Assert.Contains("GemShopGems: 22", play.Screen());
	}

	[Fact]
	public void EquipmentShopMarksOwnedItemsPreviewsBuysEquipsAndKeepsTheChoice()
	{
		using Play play = Menu();
		// Reads the texture on the shared outfit renderer to tell which jersey is shown.
		Func<string> outfit = () => DataVault.instance.SharedUIElement.OutfitRenderer.material.mainTexture.name;
		play.Do("click EquipmentButton");
		play.WaitFor("[Item1008] Owned Equipped");
		Assert.Contains("[Item1010] 10", play.Screen());
		// A first click on an unowned item only previews it, and closing the panel puts the
		// equipped jersey back.
		play.Do("click Item1010");
		Assert.Equal("jersey_1010", outfit());
		play.Do("click CloseEquipment");
		Assert.Equal("jersey_1008", outfit());

		play.Do("click EquipmentButton");
		// The second click on the previewed item buys it and equips it. The balance goes from 12
		// to 7, so the item cost 5.
		play.Do("click Item1009");
		play.Do("click Item1009");
		play.WaitFor("Purchase successful");
		Assert.Equal(7, Gems);
		// The newline checks that Equipped no longer follows the old jersey.
		Assert.Contains("[Item1008] Owned\n", play.Screen());
		Assert.Contains("[Item1009] Owned Equipped", play.Screen());

		// The shoes tab lists only shoe items and has its own equipped entry.
		play.Do("click ShoesTab");
		play.WaitFor("[Item1022] Owned Equipped");
		Assert.DoesNotContain("Item1009", play.Screen());

		// After a restart the owned and equipped items come back. Clicking an owned item twice
		// equips it without a charge and saves the choice in EQUIPPEDJERSEY.
		play.Restart();
		play.Do("press Intro");
		play.WaitFor("screen: Menu", 20);
		play.Wait(0.5f);
		play.Do("click EquipmentButton");
		play.WaitFor("[Item1009] Owned Equipped");
		play.Do("click Item1008");
		play.Do("click Item1008");
		Assert.Contains("[Item1008] Owned Equipped", play.Screen());
		Assert.Equal("jersey_1008", ObscuredPrefs.GetString("EQUIPPEDJERSEY"));
		Assert.Equal(7, Gems);
	}

	[Fact]
	public void NotEnoughGemsIsRefusedLocallyOrByTheServer()
	{
		using Play play = Menu();
		play.Do("click EquipmentButton");
		play.WaitFor("[Item1014] 50");
		// Item1014 costs 50 against 12 gems, so the second click is refused locally and offers the
		// gem shop.
		play.Do("click Item1014");
		play.Do("click Item1014");
		Assert.Contains("Insufficient gems.", play.Screen());
		Assert.Contains("[CloseGemShop]", play.Screen());
		play.Do("click CloseGemShop");
		play.Do("click CloseError");

		// With 100 gems on the device the local check passes and a request goes out, but the
		// server refuses it. The item keeps its price and the local 100 is untouched.
		ObscuredPrefs.SetInt("premium_leagueofstrikers", 100);
		play.Do("click Item1014");
		Assert.Contains("Loading...", play.Screen());
		play.WaitFor("Insufficient gems.");
		Assert.Contains("[Item1014] 50", play.Screen());
		Assert.Equal(100, Gems);

		play.Do("click CloseError");
		play.Do("click CloseEquipment");
		// One gem is below the power-up price, so the purchase is refused before any request and
		// the owned count stays 0.
		ObscuredPrefs.SetInt("premium_leagueofstrikers", 1);
		play.Do("click PowerupsButton");
		play.Do("click OpenHeadStart");
		play.Do("click BuyPowerup");
		Assert.Contains("Insufficient gems.", play.Screen());
		Assert.Contains("[CloseGemShop]", play.Screen());
		Assert.Contains("PowerupOwned: 0", play.Screen());
	}

	[Fact]
	public void EmptyPurchaseReplyLiftsTheLoadingOverlay()
	{
		using Play play = Menu();
		play.Do("click EquipmentButton");
		play.WaitFor("[Item1010] 10");
		play.Do("click Item1010");
		// The buying click is made while the request goes unanswered. The test requires a retry
		// prompt, no Loading overlay and a balance still at 12.
		play.Unanswered(() =>
		{
			play.Do("click Item1010");
			play.WaitFor("Unable to connect. Try again?");
		});
		Assert.DoesNotContain("Loading...", play.Screen());
		Assert.Equal(12, Gems);
	}

	[Fact]
	public void PowerupShopBuysOneAndRaisesTheOwnedCount()
	{
		using Play play = Menu();
		play.Do("click PowerupsButton");
		Assert.Contains("[OpenMagnetBoost] Magnet Boost Owned : 0", play.Screen());
		play.Do("click OpenMagnetBoost");
		// A cost of 2 takes 12 to 10. The owned count is stored under MAGNETBOOST and shows on the
		// list after closing.
		Assert.Contains("PowerupCost: 2", play.Screen());
		play.Do("click BuyPowerup");
		play.WaitFor("PowerupOwned: 1");
		Assert.Equal(10, Gems);
		Assert.Equal(1, ObscuredPrefs.GetInt("MAGNETBOOST"));
		play.Do("click ClosePowerup");
		Assert.Contains("[OpenMagnetBoost] Magnet Boost Owned : 1", play.Screen());
	}

	[Fact]
	public void LuckyChestForLinkedFentetorPlayersOpensOnTheServer()
	{
		using Play play = Menu("Fentetor");
		// For this carrier the menu offers the chest and not the lucky spin.
		Assert.DoesNotContain("[LuckySpin]", play.Screen());
		play.Do("click LuckyChestButton");
		// The first telco login asks for a display name. Once it is saved, a second login stores
		// it as DISPLAYNAME before the unsubscribed dialog is closed.
		play.Do("click TelcoLogin");
		play.WaitFor("[SubmitChestName]");
		play.Do("type ChestNameInput Striker");
		play.Do("click SubmitChestName");
		play.WaitFor("Name successfully updated!");
		play.Do("click TelcoLogin");
		play.Wait(1);
		Assert.Equal("Striker", ObscuredPrefs.GetString("DISPLAYNAME"));
		play.Do("click CloseUnsubscribed");
		play.Do("click LuckyChestButton");
		play.WaitFor("BtmMsg: You have 12 gem(s)");
		play.Do("drag ChestStrip 0 300");
		Assert.Contains("[BtnOpenChest] Open", play.Screen());
		play.Do("drag ChestStrip -300");
		play.Wait(0.5f);
		play.Do("click BtnOpenChest");
		// A win of 3 moves the balance from 12 to 14, so the open itself took one gem; the Open
		// button stays hidden until reset.
		play.WaitFor("Message: You won 3 gems!");
		Assert.DoesNotContain("[BtnOpenChest]", play.Screen());
		Assert.Equal(14, Gems);
		Assert.Contains("BtmMsg: You have 14 gem(s)", play.Screen());
		// Opening hides the Chest3 image, and reset shows it again and clears the message.
		Assert.False(GameObject.Find("Chest3").GetComponent<Image>().enabled);
		play.Do("click BtnResetChest");
		Assert.True(GameObject.Find("Chest3").GetComponent<Image>().enabled);
		Assert.DoesNotContain("Message:", play.Screen());
	}

	[Fact]
	public void EmptyTelcoLinkReplyOffersARetry()
	{
		using Play play = Menu("Fentetor");
		play.Do("click LuckyChestButton");
		// While the link request goes unanswered the chest reports an error; Retry sends it again
		// and reaches the name prompt.
		play.Unanswered(() =>
		{
			play.Do("click TelcoLogin");
			play.WaitFor("Something went wrong.");
		});
		play.Do("click Retry");
		play.WaitFor("[SubmitChestName]");
	}

	[Fact]
	public void LuckyChestHandlesEachStatus()
	{
		using Play play = Menu("Fentetor");
		// Marks the player as already linked, so the chest opens without the telco login.
		ObscuredPrefs.SetString("isTelcoLink", "Y");
		play.Do("click LuckyChestButton");
		play.WaitFor("BtmMsg");
		// Clicks Open, runs the engine for up to five seconds until standard output shows
		// Open=Failed, waits for the reset button and returns what was printed.
		Func<string> refused = () => Output(o =>
		{
			play.Do("click BtnOpenChest");
			Engine.Run(5, () => o.ToString().Contains("Open=Failed"));
			play.WaitFor("[BtnResetChest]");
		});
		// Ten opens: the test expects losses at i = 1, 4 and 7 (i % 3 == 1) and wins on the other
		// seven, ending on 30 gems.
		for (int i = 0; i < 10; i++)
		{
			play.Do("click BtnOpenChest");
			play.WaitFor("Message:");
			Assert.Contains(i % 3 == 1 ? "Message: Better luck next time!" : "Message: You won", play.Screen());
			play.Do("click BtnResetChest");
		}
		// The eleventh open is refused by the server, shows no message and leaves the balance at
		// 30.
		Assert.Contains("Open=Failed", refused());
		Assert.DoesNotContain("Message:", play.Screen());
		Assert.Equal(30, Gems);
		play.Do("click BtnResetChest");

		play.Do("click CloseLuckyChest");
		play.Do("click EquipmentButton");
		// Buying Item1013 for 30 empties the balance, so the next open is refused locally with
		// Insufficient Gems.
		play.WaitFor("[Item1013] 30");
		play.Do("click Item1013");
		play.Do("click Item1013");
		play.WaitFor("Purchase successful");
		play.Do("click CloseEquipment");
		play.Do("click LuckyChestButton");
		play.WaitFor("You have 0 gem(s)");
		play.Do("click BtnOpenChest");
		Assert.Contains("Insufficient Gems", play.Screen());
		play.Do("click CloseError");
		play.WaitFor("[BtnResetChest]");
		play.Do("click BtnResetChest");

		// With 5 gems the server still refuses and the balance stays at 5, so a refused open takes
		// nothing.
		ObscuredPrefs.SetInt("premium_leagueofstrikers", 5);
		Assert.Contains("Open=Failed", refused());
		Assert.Equal(5, Gems);
		play.Do("click BtnResetChest");

		// A stale token makes the open fail with the chest error text.
		ObscuredPrefs.SetString("TOKEN", "stale");
		play.Do("click BtnOpenChest");
		play.WaitFor("The chest could not be opened.");
	}

	[Fact]
	public void LuckySpinShowsTheSpinPageToSubscribersAndRefreshesGemsOnClose()
	{
		using Play play = Menu();
		// The default carrier gets the lucky spin and not the chest, and clicking it loads the
		// spin page in the web view, as standard output shows.
		Assert.DoesNotContain("[LuckyChestButton]", play.Screen());
		string log = Output(_ => play.Do("click LuckySpin"));
		Assert.Contains("[WebView] LoadURL http://spin-wheel.example/mobile/index.php?m=main&c=show_spin_wheel_cs", log);
		Assert.Contains("LuckySpinMessage: Loading the lucky spin...", play.Screen());
		// Joining asks to confirm a subscription, and cancel closes the request.
		play.Do("click JoinTournament");
		Assert.Contains("[ConfirmSubscription]", play.Screen());
		play.Do("click CancelSubscription");

		// Zeroing the local count shows that closing the spin fetches the gems again. The message
		// appears at once and is gone after a second, and the count is back to 12 from the server.
		ObscuredPrefs.SetInt("premium_leagueofstrikers", 0);
		play.Do("click CloseLuckySpin");
		Assert.Contains("LuckySpinMessage", play.Screen());
		play.Wait(1);
		Assert.DoesNotContain("LuckySpinMessage", play.Screen());
		Assert.Equal(12, Gems);
	}

	[Fact]
	public void OtherCarriersSeeTheNonSubscriberMessage()
	{
		using Play play = Menu("Telderia");
		// Carriers without the spin get the text message and no web view load.
		string log = Output(_ => play.Do("click LuckySpin"));
		Assert.Contains("LuckySpinMessage: The lucky spin is for Lorrolia subscribers only.", play.Screen());
		Assert.DoesNotContain("[WebView]", log);
	}
}
