/*
 * A Unity variant of the async controller whose game reload does nothing.
 */
namespace JalbeVio.Net
{
	public class AsyncNetworkControllerUnity : AsyncNetworkController
	{
		public override void UpdateGame()
		{
		}
	}
}
