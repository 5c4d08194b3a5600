using System.IO;
using UnityEngine;
using Xunit;

namespace Tests.Game
{
	public class DeveloperSceneTests
	{
		private static void CopyFolder(string from, string to)
		{
			foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
			{
				string target = Path.Combine(to, Path.GetRelativePath(from, file));
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target);
			}
		}

		[Fact]
		public void FxToolSavesTunedParametersThatTheGameReads()
		{
			string resources = TestHost.Fresh();
			CopyFolder(global::Start.Scene.FindResourcesFolder(), resources);
			global::Start.Scene.LoadDeveloperScene("FireFX");
			PlayerLoop.RunFrames(2);
			Vector3 before = new EnemyStatsManager().GetBurnScale(AI.ESpriteType.Hornet);

			HostInput.Tap(30f, 200f);   // the Hornet's fire sprite: selected
			PlayerLoop.RunFrames(3);
			HostInput.Press("+");   // beside Scale X
			PlayerLoop.RunFrames(3);
			HostInput.Press("Save parameters");
			PlayerLoop.RunFrames(3);

			Vector3 after = new EnemyStatsManager().GetBurnScale(AI.ESpriteType.Hornet);
			Assert.Equal(before.x + 0.1f, after.x, 4);
			Assert.Equal(before.y, after.y, 4);
			Assert.Contains("HornetEgg;", File.ReadAllText(Path.Combine(resources, "Config", "FxConfig.txt")));
		}
	}
}
