/*
 * Ad outcome: None as the zero default, then rewarded, skipped or failed.
 */
namespace JalbeVio
{
    public enum EAdResult
    {
        None = 0,

        Reward,
        Skipped,
        Failed
    }
}
