/*
 * A touchable that tracks its first touch position, a wanted slide direction and whether it was
 * slid, plus a slide hook.
 */
using UnityEngine;

public interface ISlidable : ITouchable{
	Vector3 FirstTouchPos {get; set;}
	Vector3 WantedSlideDirection {get; set;}
	bool HasBeenSlided {get; set;}

    void OnSlide();
}
