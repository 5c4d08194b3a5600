/*
 * Picks clips at random without repeats, like its base. Elements it sets up keep their clip loaded
 * and their source alive after stopping.
 */
using UnityEngine;

namespace JalbeVio.Sound
{
    public class RandomizedAudioReference : MultiAudioReference
    {
        public RandomizedAudioReference(string[] clipPaths) : this(clipPaths, 1f, false){}
        public RandomizedAudioReference(string[] clipPaths, float volume, bool recorded) : base(clipPaths, volume, recorded){}

        public override void InitializeAudioElement(AudioElement audioElement)
        {
            base.InitializeAudioElement(audioElement);

            audioElement.UnloadClipOnStop = false;
            audioElement.DestroySourceOnStop = false;
        }
    }
}
