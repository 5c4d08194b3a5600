/*
 * Base marker contract: enabled state, settable SMarkerInfos data, and handlers for the go button
 * and a won mission.
 */
using UnityEngine;
using CalsaRa;

public interface IMarkerLC
{
    bool IsEnabled { get; }
    SMarkerInfos Datas { get; set; }

    void OnGoBtnPressed();
    void OnWinMission();
}
