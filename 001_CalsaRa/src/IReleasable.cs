/*
 * Anything that can be released through a single Release call.
 */
using UnityEngine;

public interface IReleasable
{
	void Release ();
}
