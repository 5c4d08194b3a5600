using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.Game.LevelTests;

namespace Tests.Game
{
	// The in-level inventory, on typed input as Start reads it: an item produced, selected and used on the map.
	public class InventoryTests
	{
		// The first level in cheat mode, with every upgrade at its top and every item produced from the debug screen.
		private static InGameState EnterFirstLevelWithEveryItem()
		{
			GameManager game = GameBoot.Boot(new Dictionary<string, object> { { "m_CheatAvailable", true } });
			game.IsDebug = true;
			InGameState level = EnterFirstLevel(game);
			Type("key Escape", "frames 2", "press Set all upgrades to max", "press Produce all items");
			return level;
		}

		[Fact]
		public void AMissileProducedInTheInventoryIsFiredAtTheTappedSpot()
		{
			GameManager game = GameBoot.Boot();
			EnterFirstLevel(game, "tap 160 170", "tap 730 605", "tap 392 274");

			Type("tap 1010 10", "tap 373 680", "frames 660", "tap 373 680");
			Assert.Contains("text \"Tap to use\" at (398,595) [Text]", global::Start.Program.ScreenTexts());

			Type("tap 300 400");
			GameBoot.RunUntil(() => Object.FindObjectsOfType(typeof(ExplosionNuclear)).Length > 0, 120);
			Vector3 blast = ((ExplosionNuclear)Object.FindObjectsOfType(typeof(ExplosionNuclear)).Single()).transform.position;
			Assert.Equal(new Vector2(300f, 400f), new Vector2(blast.x, blast.y));
			Assert.Equal(0, game.Equipments.GetWeapon(Weapon.EWeaponType.NuclearMissile).AvailablesCount);
		}

		[Fact]
		public void TwoNuclearBlastsInARowLeaveTheCameraWhereItWas()
		{
			EnterFirstLevelWithEveryItem();
			Vector3 camera = Camera.main.transform.position;

			// The second missile explodes while the first blast still shakes the screen.
			Type("tap 1010 10", "tap 373 680", "tap 300 400", "frames 40");
			Type("key Escape", "frames 2", "press Produce all items", "tap 1010 10", "tap 373 680", "tap 700 400", "frames 300");
			Assert.Empty(Object.FindObjectsOfType(typeof(ExplosionNuclear)));
			Assert.Equal(camera, Camera.main.transform.position);
		}

		[Fact]
		public void AWeaponsTimerShowsItsCounterEachTimeTheWeaponIsSelected()
		{
			EnterFirstLevelWithEveryItem();

			// The finger of god, selected, then unselected as the inventory closes, then selected again.
			Type("tap 1010 10", "frames 10", "tap 693 680", "frames 60");
			Assert.Contains("text \"05\" at (754,788) [Counter]", global::Start.Program.ScreenTexts());
			Type("tap 1010 10", "frames 10", "tap 1010 10", "frames 10", "tap 693 680", "frames 60");
			Assert.Contains("text \"05\" at (754,788) [Counter]", global::Start.Program.ScreenTexts());
		}

		[Fact]
		public void APlacedDroneRepairsEatenSquares()
		{
			MapInGame map = EnterFirstLevelWithEveryItem().MapInGame;

			// Nine squares eaten around (300,400); the level 3 drone repairs seven of them.
			for (int i = 0; i < 9; ++i)
				map.Eat(new Vector3(275f + 25f * (i % 3), 375f + 25f * (i / 3), 0f));
			Type("frames 1");
			float eaten = map.EatenSquaresPercent;

			Type("tap 1010 10", "tap 52 221", "tap 300 400", "frames 600");
			Assert.Equal(eaten * 2f / 9f, map.EatenSquaresPercent, 5);
		}

		[Fact]
		public void APlacedTurretsBulletThatMissesIsReleasedAtItsTargetPoint()
		{
			EnterFirstLevelWithEveryItem();
			Type("drag 1020 384 1020 768", "drag 512 20 0 20", "frames 600", "tap 1010 10", "tap 52 285", "tap 300 450");

			// Ten seconds of fire at the hornets: no bullet flies longer than a second, and those that miss end at their target point.
			Dictionary<TurretBullet, int> flying = new Dictionary<TurretBullet, int>();
			int atTarget = 0;
			for (int frame = 0; frame < 600; ++frame)
			{
				Type("frames 1");
				foreach (TurretBullet bullet in Object.FindObjectsOfType(typeof(TurretBullet)).Cast<TurretBullet>().Where(b => !flying.ContainsKey(b)))
					flying[bullet] = frame;
				foreach (TurretBullet bullet in flying.Keys.Where(b => !b.gameObject.activeSelf).ToList())
				{
					atTarget += JalbeVio.Matht.SquareDistXY(bullet.transform.position, bullet.SteerArrival.Target) < 10f * 10f ? 1 : 0;
					flying.Remove(bullet);
				}
				Assert.DoesNotContain(flying.Values, fired => frame - fired > 60);
			}
			Assert.NotEqual(0, atTarget);
		}
	}
}
