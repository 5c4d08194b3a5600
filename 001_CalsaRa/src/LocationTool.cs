/*
 * A coroutine starts the device location service, waits up to 10 seconds of frame time for it to
 * leave Initializing, and reports either the last fix or a failure reason through the handlers. It
 * stops the service on every path that started it. StopService sets a shared flag that makes a
 * waiting coroutine stop the service and exit without calling either handler.
 */
using UnityEngine;
using System.Collections;

using JalbeVio;

public static class LocationTool {
    // classes
    public enum EResponse {
        Disabled,
        Error,
        TimeOut,
    }

    // members
    private const float c_LocationTimeOut = 10;
    private static bool m_ServiceStoped = false;

    public static IEnumerator GetLocationCoroutine(System.Action<LocationInfo> successHandler, System.Action<EResponse> failHandler) {
        // The flag is cleared at the start of each run, so a StopService call made before the
        // coroutine starts has no effect.
        m_ServiceStoped = false;

        var location = Input.location;
        if (Application.isEditor || !location.isEnabledByUser) {
            if (failHandler != null) {
                failHandler(EResponse.Disabled);
            }
            yield break;
        }

        location.Start();

        float timer = c_LocationTimeOut;
        while (location.status == LocationServiceStatus.Initializing && timer > 0) {
            yield return null;
            if (m_ServiceStoped) {
                location.Stop();
                yield break;
            }
            timer -= Time.deltaTime;
        }

        if (location.status == LocationServiceStatus.Initializing) {
            location.Stop();
            if (failHandler != null) {
                failHandler(EResponse.TimeOut);
            }
            yield break;
        }

        if (location.status == LocationServiceStatus.Failed) {
            location.Stop();
            if (failHandler != null) {
                failHandler(EResponse.Error);
            }
            yield break;
        }

        if (successHandler != null) {
            successHandler(location.lastData);
        }

        location.Stop();
    }

    public static void StopService() {
        m_ServiceStoped = true;
    }
}
