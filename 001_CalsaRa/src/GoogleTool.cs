/*
 * Static entry points on a singleton that fetch a satellite map texture and turn a street address
 * into coordinates through Google's web APIs. A map download either starts from given coordinates
 * or first asks LocationTool for a GPS fix. It then runs a web request and reports the result
 * through the stored EResponse callback. StopDownload cancels both steps and drops the texture.
 * Address conversion shares none of that state: its two callbacks travel in the request's
 * parameter array and are read back by static handlers that walk the geocoding JSON.
 */
using System;
using System.Collections;
using UnityEngine;
using JalbeVio;

//==================================================
public sealed class GoogleTool : MonoBehaviourManagerBase<GoogleTool>
{
    public enum EResponse : int
    {
        None = 0,
        ErrorNetwork, //failed to connect to your domain
        ErrorNetworkTimeOut,
        ErrorGPS, // User must activate GPS
        ErrorGPSTimeOut,
        ErrorNotFound, // Cannot found map for the localization, try to decrease zoom
        Canceled,
        Success
    }

    public const string c_Tag = "Google";
    
    const string c_MapUrl = "http://maps.googleapis.com/maps/api/staticmap?center={0},{1}&zoom={2}&size=640x640&scale=2&maptype=satellite&sensor=false";
    const string c_ConvertUrl = "http://maps.googleapis.com/maps/api/geocode/json?address={0}&sensor=false";
    
    const float c_TimeOut = 20;

    /// <summary>
    /// This is a byte count of the map's PNG encoding.
    /// </summary>
    const int c_MapTexSizeThreshold = 70000;
    
    //-----
    EResponse m_MapResponse = EResponse.None;
    LocationInfo m_LocationInfos = default(LocationInfo);
    /// <summary>
    /// Only one download callback is kept, so a second DownloadMap call replaces the first caller's
    /// callback.
    /// </summary>
    System.Action<EResponse> m_OnEndDownloadingMap = null;
    
    //-----
    Texture2D m_MapDownloaded;

    //----
    public delegate void ConvertAddressSucceed(double latitude, double longitude);
    public delegate void ConvertAddressFailed();

    //----
    bool m_DownloadCanceled = false;

    //----
    JalbeVio.Web.WWWDataUrl m_WWWData = null;

    //-----
    public static Texture2D MapDownloaded {
        get {
            return Instance.m_MapDownloaded;
        }
    }

    //-----
    public static void DownloadMap(System.Action<EResponse> onEndDownloading, System.Action<float> loading, int zoom)
    {
        GoogleTool instance = GoogleTool.Instance;

        //-----
        instance.m_DownloadCanceled = false;
        instance.m_OnEndDownloadingMap = onEndDownloading;

        instance.StartCoroutine(instance.LoadMap(loading, zoom));
    }

    //-----
    public static void DownloadMap(System.Action<EResponse> onEndDownloading, System.Action<float> loading, double latitude, double longitude, int zoom)
    {
        GoogleTool instance = GoogleTool.Instance;

        //-----
        instance.m_DownloadCanceled = false;
        instance.m_OnEndDownloadingMap = onEndDownloading;

        instance.StartCoroutine(instance.LoadMap(loading, latitude, longitude, zoom));
    }

    //-----
    public static void Release()
    {
        GoogleTool instance = GoogleTool.Instance;

        //-----
        instance.m_MapDownloaded = null;
    }
    
    //-----
    public static void ConvertToGPS(string address, ConvertAddressSucceed onConvertSucceed, ConvertAddressFailed onConvertFailed)
    {
        XKLog.Log(c_Tag,string.Format("Convert to GPS : {0}", address));
        
        //------
        address = System.Uri.EscapeDataString(address);
        
        //------
        string url = string.Format(c_ConvertUrl, address);
        // Index 0 holds the success callback and index 1 the failure callback. OnConvertSucceed
        // and OnConvertFailed read them back by these positions.
        object[] parameters = { onConvertSucceed, onConvertFailed };
        
        //------
        GoogleTool instance = GoogleTool.Instance;
        // Nothing is stored on the instance, so conversions can overlap with each other and with a
        // map download.
        JalbeVio.Web.WWWDataUrl www = new JalbeVio.Web.WWWDataUrl(url, OnConvertSucceed, OnConvertFailed, parameters, (byte)JalbeVio.Web.EContent.Text, c_TimeOut);
        
        //------
        instance.StartCoroutine(JalbeVio.Web.WWWCoroutine(instance, www));
    }
    
    //-----
    public static void StopDownload()
    {
        GoogleTool instance = GoogleTool.Instance;

        //------
        instance.m_DownloadCanceled = true;
        
        //------
        LocationTool.StopService();

        //------
        if(instance.m_WWWData != null){
            // This marks the running request canceled and forgets it. LoadMap also clears
            // m_WWWData when its coroutine finishes.
            instance.m_WWWData.Canceled = true;
            instance.m_WWWData = null;
        }
        
        //------
        instance.m_MapDownloaded = null;
    }

    //-----------
    IEnumerator LoadMap(System.Action<float> loading, int zoom)
    {
        // Initialize
        m_MapResponse = EResponse.None;

        // GPS
        yield return StartCoroutine(LocationTool.GetLocationCoroutine(OnGPSSuccess, OnGPSFail));
        
        // Abort
        if(m_DownloadCanceled){
            // This is checked after the GPS step, so a StopDownload during the wait for a fix ends
            // the chain without starting the map request.
            yield break;
        }
        
        // Download map for the gps
        if(m_MapResponse == EResponse.None)
        {
            // Only a successful fix leaves the response at None. OnGPSFail has already reported an
            // error and set it.
            yield return StartCoroutine(LoadMap(loading, m_LocationInfos.latitude, m_LocationInfos.longitude, zoom));
        }
    }

    //-----------
    IEnumerator LoadMap(System.Action<float> loading, double latitude, double longitude, int zoom)
    {
        XKLog.Log(c_Tag, string.Format("GoogleTool Coordinate : {0};{1}", latitude.ToString(), longitude.ToString()));
        
        //-----
        string url = string.Format(c_MapUrl, latitude.ToString(), longitude.ToString(), zoom.ToString());
        
        //-----
        m_WWWData = new JalbeVio.Web.WWWDataUrl(url, OnDownloadMapSucceed, OnDownloadMapFailed, null, (int)JalbeVio.Web.EContent.Texture, -1, loading);
        
        //-----
        yield return StartCoroutine(JalbeVio.Web.WWWCoroutine(this, m_WWWData));
        
        //-----
        m_WWWData = null;
    }

    //-----------
    void OnGPSSuccess(LocationInfo infos)
    {
        // This only stores the fix. LoadMap reads it after the GPS coroutine returns.
        m_LocationInfos = infos;
    }
    
    //-----------
    void OnGPSFail(LocationTool.EResponse response)
    {
        switch(response)
        {
            case LocationTool.EResponse.TimeOut:
            // A LocationTool timeout maps to ErrorGPSTimeOut, and any other failure maps to
            // ErrorGPS.
            this.CallEndDownloadingMap(EResponse.ErrorGPSTimeOut); 
            break;
            
            default:
            this.CallEndDownloadingMap(EResponse.ErrorGPS); 
            break;
        }
    }
    
    //-----------
    void OnDownloadMapSucceed(WWW www, object[] parameters)
    {
        // The size of the PNG encoding decides the outcome below. A texture of
        // c_MapTexSizeThreshold bytes or less counts as ErrorNotFound and is destroyed.
        Texture2D map = www.texture;
        
        //-----
        if(map.EncodeToPNG().Length > c_MapTexSizeThreshold){
            
            // The previous map is destroyed before it is replaced, unless it is the same texture
            // object.
            if(m_MapDownloaded != null && m_MapDownloaded != map){
                Destroy(m_MapDownloaded);
            }
            m_MapDownloaded = map;
            
            this.CallEndDownloadingMap(EResponse.Success);
        }
        else{
            Destroy(map);
            this.CallEndDownloadingMap(EResponse.ErrorNotFound);
        }
    }
    
    //-----------
    void OnDownloadMapFailed(JalbeVio.Web.EError response, object[] parameters)
    {
        // A web timeout maps to ErrorNetworkTimeOut, and any other web error maps to ErrorNetwork.
        this.CallEndDownloadingMap(response == JalbeVio.Web.EError.TimeOut ? EResponse.ErrorNetworkTimeOut : EResponse.ErrorNetwork);
    }
    
    //-----------
    void CallEndDownloadingMap(EResponse response)
    {
        XKLog.Log(response == EResponse.Success ? c_Tag : "Error", string.Format("GoogleTool Result : {0}", response.ToString()));

        //----
        m_MapResponse = response;

        // Callback
        if(m_OnEndDownloadingMap != null){
            // m_MapResponse is set before the callback runs, so the callback and LoadMap both see
            // the final response.
            m_OnEndDownloadingMap(response);
        }
    }

    //-----------
    static void OnConvertSucceed(WWW www, object[] parameters)
    {
        string result = www.text;

        // Empty
        if(string.IsNullOrEmpty(result)){
            // An empty body is reported through the same failure path as a network error.
            OnConvertFailed(JalbeVio.Web.EError.NetworkError, parameters);
            return;
        }
        
        XKLog.Log(c_Tag, string.Format("GoogleTool Result : {0}", result));
        
        // Parse
        Hashtable json = JalbeVio.Data.MiniJson.JsonDecode(result, true) as Hashtable;
                
        // The expected shape is results[0].geometry.location with lat and lng. Each missing level
        // ends in the failure callback.
        if(json == null || !json.ContainsKey("results")){
            OnConvertFailed(JalbeVio.Web.EError.NetworkError, parameters);
            return;
        }
        
        //------
        ArrayList results = (ArrayList)json["results"];

        // An empty results list also counts as a failure.
        if(results.Count == 0){
            OnConvertFailed(JalbeVio.Web.EError.NetworkError, parameters);
            return;
        }
                
        //------
        Hashtable result0 = (Hashtable)results[0];
        
        if(!result0.ContainsKey("geometry")){
            OnConvertFailed(JalbeVio.Web.EError.NetworkError, parameters);
            return;
        }
                
        //------
        Hashtable geometry = (Hashtable)result0["geometry"];

        if(!geometry.ContainsKey("location")){
            OnConvertFailed(JalbeVio.Web.EError.NetworkError, parameters);
            return;
        }
                       
        //------
        Hashtable location = (Hashtable)geometry["location"];
        
        if(!location.ContainsKey("lat") || !location.ContainsKey("lng")){
            OnConvertFailed(JalbeVio.Web.EError.NetworkError, parameters);
            return;
        }

        //------
        ConvertAddressSucceed onConvertSucceed = parameters[0] as ConvertAddressSucceed;
        
        if(onConvertSucceed != null){
            // Both values are unboxed as double, so this succeeds only if the decoder stored them
            // as double.
            onConvertSucceed((double)location["lat"], (double)location["lng"]);
        }
    }

    //-----------
    static void OnConvertFailed(JalbeVio.Web.EError error, object[] parameters)
    {
        XKLog.Log("Error", "Convert to GPS fail");

        // This is index 1 of the array built in ConvertToGPS.
        ConvertAddressFailed onConvertFailed = parameters[1] as ConvertAddressFailed;
        
        if(onConvertFailed != null){
            onConvertFailed();
        }
    }
}
