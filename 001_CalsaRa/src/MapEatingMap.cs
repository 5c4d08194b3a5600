/*
 * Map with no city-texture download: the constructor reports a network timeout, and CreateSmoke
 * does nothing.
 */
using UnityEngine;
using JalbeVio;

public sealed class MapEatingMap : Map
{

    // 構造関数
    public MapEatingMap() : base(null)
    {
        OnEndDownloadCityTexture(GoogleTool.EResponse.ErrorNetworkTimeOut);
    }

    public void Clean()
    {
        Clean(true);
    }

    protected override void CreateSmoke(int idx)
    {

    }
}
