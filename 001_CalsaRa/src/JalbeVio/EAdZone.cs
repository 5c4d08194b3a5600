/*
 * Ad zone kinds, plain video at 0 and rewarded video at 1.
 */
namespace JalbeVio
{
    public enum EAdZone
    {
        video = 0,
        rewardedVideo = 1,
    }
}
