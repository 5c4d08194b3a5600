using System.Reflection;
using JalbeVio;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Tests.Game
{
	// Issue 7: the upgrades tree (J10), the shop (J11) and an ad watched for a credit (J12).
	public class UpgradesShopAdTests
	{
		// Screen points (tk2d units) of the controls the jobs use.
		private const float c_PopupYesX = 392, c_PopupOkX = 512, c_PopupButtonsY = 274;

		private static GameManager BootToMainMenu(byte coins = 0)
		{
			GameManager game = GameBoot.Boot();
			Reach<MainMenuState>(game);
			game.PlayerCoins = coins;
			return game;
		}

		private static void Tap(float x, float y)
		{
			HostInput.Tap(x, y);
			GameBoot.RunUntil(() => !HostInput.Busy, 120);
			PlayerLoop.RunFrame();
		}

		// Waits for state S, then for the menus' short no-touch time after a fade.
		private static void Reach<S>(GameManager game) where S : GameState
		{
			Assert.True(GameBoot.ReachState<S>(game));
			PlayerLoop.RunFrames(30);
		}

		private static void Enter<S>(GameManager game) where S : GameState, new()
		{
			game.GetFSM().ChangeState<S>();
			Reach<S>(game);
		}

		private static object Saved(string key)
		{
			return SaveManager.Instance.GetValue(key);
		}

		// --- The jobs, from the main menu as Start reaches them ---

		[Fact]
		public void UpgradeIsBoughtWithEnoughCoinsAndRefusedWithout()
		{
			GameManager game = BootToMainMenu();
			Tap(512, 420); // Upgrades
			Reach<UpgradesTreeState>(game);

			Tap(730, 555); // Fire laser, level 1: 1 coin, none owned
			Assert.True(game.PopupOK.IsVisible);
			Tap(c_PopupOkX, c_PopupButtonsY);
			Assert.Equal((byte)0, (byte)Saved("Laser_1"));

			game.PlayerCoins = 1;
			Tap(730, 555);
			Assert.True(game.PopupYN.IsVisible);
			Tap(c_PopupYesX, c_PopupButtonsY);
			Assert.Equal((byte)1, (byte)Saved("Laser_1"));
			Assert.Equal((byte)0, game.PlayerCoins);
		}

		[Fact]
		public void StockAndBatteriesAreBought()
		{
			GameManager game = BootToMainMenu(4);
			game.Upgrades.UpdateEquipmentDatas(Equipment.EEquipmentType.Weapon, 0, 1); // Nuclear missile owned
			Tap(512, 420);
			Reach<UpgradesTreeState>(game);

			Tap(160, 170); // Weapons
			Tap(990, 605); // Nuclear missile's stock: 2 coins
			Tap(c_PopupYesX, c_PopupButtonsY);
			Assert.Equal((byte)4, (byte)Saved("ItemStock_NuclearMissile"));
			Assert.Equal((byte)2, game.PlayerCoins);

			Tap(160, 350); // Energy, shown selected (its background hidden), the Back button left as it was
			var menu = (System.Collections.Generic.List<IMenuElement>)typeof(GameMenuState).GetField("m_MenuElements", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.GetState<UpgradesTreeState>());
			Assert.False(menu[3].IElement.Obj.transform.GetChild(0).GetChild(0).gameObject.activeSelf);
			Assert.True(menu[4].IElement.Obj.transform.GetChild(0).GetChild(0).gameObject.activeSelf);
			Tap(785, 270); // Button5: 5 batteries for 2 coins
			Tap(c_PopupYesX, c_PopupButtonsY);
			Assert.Equal((byte)10, game.NuclearBatteriesCount);
			Assert.Equal((byte)0, game.PlayerCoins);
		}

		[Fact]
		public void PurchaseFailsUnpaidAndAddsCreditsWhenPaid()
		{
			GameManager game = BootToMainMenu();
			Tap(512, 420);
			Reach<UpgradesTreeState>(game);
			Tap(160, 470); // Shop icon
			Reach<ShopState>(game);

			Tap(512, 480); // Buy credits_x10
			Assert.True(game.PopupOK.IsVisible);
			Assert.Equal((byte)0, game.PlayerCoins);
			Tap(c_PopupOkX, c_PopupButtonsY);

			StandInStoreController.StandInPaid = true;
			try
			{
				Tap(512, 480);
				Assert.Equal((byte)10, game.PlayerCoins);
				Tap(c_PopupOkX, c_PopupButtonsY);
				Tap(512, 300); // Buy credits_x30
				Assert.Equal((byte)40, game.PlayerCoins);
			}
			finally
			{
				StandInStoreController.StandInPaid = false;
			}
		}

		[Fact]
		public void AdWatchedOnTheFailScreenGivesACredit()
		{
			GameManager game = BootToMainMenu();
			Enter<EndLevelFailState>(game);

			Tap(730, 100); // RetryZone
			Assert.True(game.PopupYN.IsVisible);
			Tap(c_PopupYesX, c_PopupButtonsY);

			Reach<UpgradesTreeState>(game);
			Assert.Equal((byte)1, game.PlayerCoins);
			Assert.Equal((short)1, game.TotalWatchAdd);
		}

		// --- The rules the jobs rest on ---

		[Fact]
		public void UnlockNeedsPlayerLevelPriceAndPrerequisitesExceptInDebug()
		{
			GameManager game = BootToMainMenu(3);
			game.PlayerLevel = 3;
			IUnlockableElement fire3 = game.Evolution.GetUnlockableElement(Equipment.EEquipmentType.Laser, 1, 3); // level 3, 3 coins, after Base 2 and Fire 2
			Assert.False(fire3.IsUnlockable());

			game.Upgrades.UpdateEquipmentDatas(Equipment.EEquipmentType.Laser, 0, 2);
			game.Upgrades.UpdateEquipmentDatas(Equipment.EEquipmentType.Laser, 1, 2);
			game.Evolution.SyncInfos();
			Assert.True(fire3.IsUnlockable());
			game.PlayerLevel = 2;
			Assert.False(fire3.IsUnlockable());
			game.PlayerLevel = 3;
			game.PlayerCoins = 2;
			Assert.False(fire3.IsUnlockable());

			game.IsDebug = true;
			Assert.True(fire3.IsUnlockable());
			fire3.Unlock();
			Assert.Equal((byte)2, game.PlayerCoins);
			Assert.Equal((byte)3, game.Upgrades.GetLevelOfEquipment(Equipment.EEquipmentType.Laser, 1));
		}

		[Fact]
		public void StockStopsAtFourAndBatteriesAtNinetyNine()
		{
			GameManager game = BootToMainMenu(1);
			Item missile = game.Equipments.GetItem(Equipment.EEquipmentType.Weapon, 0);
			Assert.Equal(Item.EConsumableValidity.LevelRequired, missile.GetEConsumableValidity());
			game.Upgrades.UpdateEquipmentDatas(Equipment.EEquipmentType.Weapon, 0, 1);
			Assert.Equal(Item.EConsumableValidity.CoinsRequired, missile.GetEConsumableValidity()); // 2 coins
			missile.OnConsumableItemBought();
			missile.OnConsumableItemBought();
			Assert.Equal(4, missile.AvailablesCount);
			Assert.Equal(Item.EConsumableValidity.FullStock, missile.GetEConsumableValidity());

			game.PlayerCoins = 6;
			game.NuclearBatteriesCount = 97;
			Tap(512, 420);
			Reach<UpgradesTreeState>(game);
			Tap(160, 350);
			Tap(785, 270);
			Tap(c_PopupYesX, c_PopupButtonsY);
			Assert.Equal((byte)99, game.NuclearBatteriesCount);
			Tap(785, 270); // full: refused
			Assert.True(game.PopupOK.IsVisible);
			Assert.Equal((byte)4, game.PlayerCoins);
		}

		[Fact]
		public void CreditsCapIsFivePerLevelAgainstWonLevelsFriendMissionsAndAds()
		{
			GameManager game = BootToMainMenu();
			SaveManager save = SaveManager.Instance;
			save.SetValue("CurrentLevelId", (byte)3); // 3 levels won: 6 credits
			save.SetValue("TotalSuccessFriend", (short)1);
			save.SetValue("TotalWatchAd", (short)12);
			Assert.False(game.ReachMaxCredits()); // 19 < 20
			save.SetValue("TotalWatchAd", (short)13);
			Assert.True(game.ReachMaxCredits());
		}

		[Fact]
		public void ImageAdAtTheCreditsCapGoesOnWithoutReward()
		{
			GameManager game = BootToMainMenu();
			SaveManager.Instance.SetValue("TotalWatchAd", (short)5); // cap of level 1 reached
			Enter<EndLevelFailState>(game);
			typeof(EndLevelState).GetField("s_AskAdDisplayed", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, (byte)1); // second press

			Tap(294, 100); // BackToMain: no WatchAd offer at the cap
			Assert.False(game.PopupYN.IsVisible);
			GameBoot.RunUntil(() => GameBoot.CurrentState(game) is AdState, 120);
			Assert.IsType<AdState>(GameBoot.CurrentState(game));
			Assert.True(GameBoot.ReachState<MainMenuState>(game));
			Assert.Equal((byte)0, game.PlayerCoins);
			Assert.Equal((short)5, game.TotalWatchAdd);
		}
	}
}
