using UnityEngine;
using Xunit;

namespace Tests.Game
{
	// The game's grid map: enemies eat squares, lasers repair them, the eaten share decides defeat.
	public class MapTests
	{
		private static readonly Vector3 s_Square = new Vector3(500f, 400f, 0f);

		[Fact]
		public void EatenSquaresRaiseTheEatenShareAndRepairBringsItBack()
		{
			TestHost.Fresh();
			Map map = new MapEatingMap();

			Assert.False(map.Eat(s_Square, 60f));
			Assert.False(map.Is(s_Square, Map.EGridSquareState.Destroyed, Map.EGridSquareState.Destroyed));
			Assert.True(map.Eat(s_Square, 60f));
			map.Update();

			Assert.True(map.Is(s_Square, Map.EGridSquareState.Destroyed, Map.EGridSquareState.Destroyed));
			Assert.Equal(1f / (Map.c_SquaresCountX * Map.c_SquaresCountY), map.EatenSquaresPercent, 5);
			Assert.True(map.IsDestroyed(0f));
			Assert.True(map.FindNearest(new Vector3(100f, 100f, 0f), Map.EGridSquareState.Destroyed, 0, out Vector3 nearest));
			Assert.True(map.Convert(s_Square, out Vector3 center));
			Assert.Equal(center, nearest);

			map.Repair(s_Square);
			map.Update();

			Assert.Equal(0f, map.EatenSquaresPercent);
			Assert.False(map.IsDestroyed(0f));
			Assert.True(map.Eat(new Vector3(5f, 5f, 0f)));
		}
	}
}
