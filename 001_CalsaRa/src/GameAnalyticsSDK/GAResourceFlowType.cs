/*
 * Resource flow direction (Source for gains, Sink for spending), with Undefined as zero.
 */
namespace GameAnalyticsSDK
{
	public enum GAResourceFlowType
	{
		Undefined = 0,
		Source = 1,
		Sink = 2
	} 
}
