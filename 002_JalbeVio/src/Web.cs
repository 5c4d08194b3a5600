using System;
using System.Collections;
using UnityEngine;

namespace JalbeVio
{
  public static partial class Web
  {
    public enum EError
    {
      ErrorURL,
      ErrorTimeOut,
      ErrorNetwork,
      TimeOut = ErrorTimeOut, NetworkError = ErrorNetwork, // the game's names
    }

    public delegate void CallBackWWWSucceed(WWW www, object[] list);

    public delegate void CallBackWWWFailed(EError error, object[] list);

    public delegate void CallBackWWWHandler(object[] list);

    public static CallBackWWWHandler OnWWWSucceed;

    public static CallBackWWWHandler OnWWWFailed;

    #region WWW 

    public abstract class WWWData : XKObject
    {

      public string Url { get; private set; }

      public float TimeOut { get; private set; }

      public CallBackWWWSucceed Succeed { get; private set; }

      public CallBackWWWFailed Failed { get; private set; }

      public Action<float> Loading { get; private set; }

      public object[] Parameters { get; private set; }

      public int NbCall { get; internal set; }

      public bool Canceled { get; set; }

      protected WWWData(string url, CallBackWWWSucceed succeed,
        CallBackWWWFailed failed, object[] parameters, int nbCall, float timeOut) : this(url, succeed, failed, parameters, nbCall, timeOut, null)
      {}

      protected WWWData(string url, CallBackWWWSucceed succeed,
        CallBackWWWFailed failed, object[] parameters, int nbCall, float timeOut, Action<float> loading)
      {
        Url = url;
        Parameters = parameters;
        Failed = failed;
        Succeed = succeed;
        NbCall = nbCall;
        TimeOut = timeOut;
        Loading = loading;
      }
    }

    public class WWWDataUrl : WWWData
    {
      public WWWDataUrl(string url, CallBackWWWSucceed succeed,
          CallBackWWWFailed failed, object[] parameters, int nbCall, float timeOut) : base(url, succeed, failed, parameters, nbCall, timeOut)
      { }

      public WWWDataUrl(string url, CallBackWWWSucceed succeed,
         CallBackWWWFailed failed, object[] parameters, int nbCall, float timeOut, Action<float> loading) : base(url, succeed, failed, parameters, nbCall, timeOut, loading)
      { }
    }

    private static WWW CreateWWW(WWWData wwwData)
    {
      string url = wwwData.Url;

      switch (Application.platform)
      {
        case RuntimePlatform.OSXEditor:
        case RuntimePlatform.WindowsEditor:
        case RuntimePlatform.Android:
          if (!string.IsNullOrEmpty(url))
          {
            int end = url.IndexOf("://", System.StringComparison.Ordinal);
            if (end < 0)
              end = 0;
            else
              end += 3;
            int start = url.IndexOf('/', end);
            if (start < 0)
            {
              start = url.IndexOf('?', end);
              if (start < 0)
                start = url.Length;
            }
            if (url.IndexOf('_', end, start - end) >= 0)
              throw new System.NotSupportedException("Android Error: URL contains '_'");
          }
          break;
        default:
            break;
      }
      if (wwwData is WWWDataUrl)
        return new WWW(url);
      if (wwwData is WWWDataForm)
        return new WWW(url, (wwwData as WWWDataForm).Form);
      if (wwwData is WWWDataHeader)
      {
        var headerData = wwwData as WWWDataHeader;

        if (headerData.Header == null)
          return new WWW(url, headerData.Datas);

        var headers = new System.Collections.Generic.Dictionary<string, string>();
        foreach (DictionaryEntry item in headerData.Header)
          headers.Add((string)item.Key, (string)item.Value);
        return new WWW(url, headerData.Datas, headers);
      }
      throw new System.NotSupportedException(wwwData.GetType() + " unknown");
    }

    public static IEnumerator WWWCoroutine(MonoBehaviour script, WWWData wwwData)
    {
      WWW www = CreateWWW(wwwData);
      if (www == null)
      {
        if (wwwData != null && wwwData.Failed != null)
          wwwData.Failed(EError.ErrorURL, wwwData.Parameters);
        if (OnWWWFailed != null)
        {
          if (wwwData != null)
            OnWWWFailed(wwwData.Parameters);
          else
            OnWWWFailed(null);
        }
      }
      else
      {
        using (www)
        {
          if (wwwData.TimeOut <= 0)
          {
            while (!www.isDone && www.error == null)
            {
              if (wwwData.Loading != null)
                wwwData.Loading(www.progress);
              yield return null;
              if (wwwData.Canceled)
                yield break;
            }
          }
          else
          {
            var time = wwwData.TimeOut;
            while (!www.isDone && www.error == null)
            {
              if (wwwData.Loading != null)
                wwwData.Loading(www.progress);
              yield return null;
              if (wwwData.Canceled)
                yield break;
              time -= Time.deltaTime;
              if (time < 0)
              {
                if (wwwData.Failed != null)
                  wwwData.Failed(EError.ErrorTimeOut, wwwData.Parameters);

                if (OnWWWFailed != null)
                {

                  OnWWWFailed(wwwData.Parameters);
                }
                yield break;
              }
            }
          }
          if (www.error == null)
          {
            if (wwwData.Succeed != null)
              wwwData.Succeed(www, wwwData.Parameters);
            if (OnWWWSucceed != null)
              OnWWWSucceed(wwwData.Parameters);
          }
          else
          {
            XKLog.LogYellow(www.error);
            var curNbCall = wwwData.NbCall;
            if (curNbCall > 0)
            {
              wwwData.NbCall = curNbCall - 1;
              script.StartCoroutine(WWWCoroutine(script, wwwData));
            }
            else
            {
              if (wwwData.Failed != null)
                wwwData.Failed(EError.ErrorNetwork, wwwData.Parameters);
              if (OnWWWFailed != null)
                OnWWWFailed(wwwData.Parameters);
            }
          }
        }
      }
    }

    #endregion WWW
  }
}
