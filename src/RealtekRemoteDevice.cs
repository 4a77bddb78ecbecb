/*
 * Sends commands to the camera over HTTP. Each command is a POST to a cgi-bin path on urlBase, or
 * on urlTest for one SSID prefix; the body is usually a MiniJSON-encoded object, and the reply
 * goes to a Finished(error, msg) callback. The _post coroutines handle Digest login: Start seeds
 * an empty Authorization header, a failed request is retried once with a digest built from the
 * WWW-Authenticate reply, and a header that works is cached in digestAuthHeader for later calls.
 * Firmware upload sends a bundled file in slices; each POST is chained from the previous reply and
 * can be stopped through fwUpdateCanceled. The class also provides the RTSP URL, a persistent
 * singleton and the local media folder.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using System;
using System.IO;
using MiniJSON;

public class RealtekRemoteDevice : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; GetInstance returns null until then.
    /// </summary>
    private static RealtekRemoteDevice instance = null;

    [System.Serializable]
    public class OnConnectEvent : UnityEvent { }
    public OnConnectEvent onConnected;


    /// <summary>
    /// Overwritten in Awake with the product name plus "Record"; GetMediaPath uses it as the save
    /// subfolder.
    /// </summary>
    public string saveFolder = "Record";


    public string username = "admin";
    public string password = "<password>";
    public string urlTest = "http://192.168.0.222";
    public string urlBase = "http://192.168.39.1";


    public string rtspAddress
    {
        get
        {
            string wifiName = nativeHelper.GetWifiSSID();
            return urlBase.Replace("http", "rtsp") + ":43794/profile1";
        }
    }

    public NativeHelper nativeHelper
    {
        get
        {
            // Looks the helper up by GameObject name on every access; a scene without an object
            // named NativeHelper throws here.
            return GameObject.Find("NativeHelper").GetComponent<NativeHelper>();
        }

    }


    //Init
    public void Awake()
    {
        Debug.Log("RealtekRemoteDevice Init");
        saveFolder = Application.productName + "Record";
        //Check if instance already exists
        if (instance == null)
        {
            //if not, set instance to this
            instance = this;
        }
        //If instance already exists and it's not this:
        else
        {
            //Then destroy this. This enforces our singleton pattern, meaning there can only ever be one instance.
            Destroy(gameObject);
        }
        //Sets this to not be destroyed when reloading scene
        DontDestroyOnLoad(gameObject);
    }

    public static RealtekRemoteDevice GetInstance()
    {
        return instance;
    }

    public void Destroy()
    {
        GameObject.Destroy(gameObject);
    }


    /// <summary>
    /// Null only until Start. After that it holds either the empty seed header or the last digest
    /// header that succeeded, and it is sent with every POST.
    /// </summary>
    private Dictionary<string, string> digestAuthHeader = null;
    /// <summary>
    /// Builds a Digest Authorization value from a failed reply: HA1 = MD5(username:realm:password),
    /// HA2 = MD5(method:path), response = MD5(HA1:nonce:HA2), each as lowercase hex. No qop, cnonce
    /// or nc fields are computed or sent. Returns null when the reply has no header starting with
    /// "Digest ".
    /// </summary>
    private string DigestAuthenticate(WWW www, string method, string path)
    {
        string authenticateString;
        www.responseHeaders.TryGetValue("WWW-Authenticate", out authenticateString);
        if (authenticateString == null || !authenticateString.StartsWith("Digest "))
        {
            return null;
        }

        // Substring(7) skips the "Digest " prefix; realm and nonce must both be present or the
        // indexer throws.
        Dictionary<string, string> fileds = SplitAuthFileds(authenticateString.Substring(7));
        foreach (string key in fileds.Keys)
        {
            Debug.Log(key + ":" + fileds[key]);
        }

        MD5 md5 = new MD5CryptoServiceProvider();

        string ha1 = null;
        string ha1_data = username + ":" + fileds["realm"] + ":" + password;
        byte[] ha1Bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(ha1_data));
        // BitConverter gives "AB-CD-..."; removing the dashes and lowering the case yields the
        // 32-character hex form used in the digest.
        ha1 = BitConverter.ToString(ha1Bytes).Replace("-", string.Empty).ToLower();

        string ha2 = null;
        string ha2_data = method + ":" + path;
        byte[] ha2Bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(ha2_data));
        ha2 = BitConverter.ToString(ha2Bytes).Replace("-", string.Empty).ToLower();

        string response = null;
        string response_data = ha1 + ":" + fileds["nonce"] + ":" + ha2;
        byte[] responseBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(response_data));
        response = BitConverter.ToString(responseBytes).Replace("-", string.Empty).ToLower();

        string header = string.Empty;
        header += "Digest ";
        header += "username=\"" + username + "\",";
        header += "realm=\"" + fileds["realm"] + "\",";
        header += "nonce=\"" + fileds["nonce"] + "\",";
        header += "uri=\"" + path + "\",";
        header += "response=\"" + response + "\"";

        Debug.Log("authenticate: Digest username=\"" + username + "\", uri=\"" + path + "\"");
        return header;
    }

    /// <summary>
    /// Splits on commas outside quotes, because the lookahead matches only when an even number of
    /// quotes follows. Example: realm="a,b", nonce="x" gives realm→a,b and nonce→x. Each pair
    /// splits on its first '=' only, so values keep later '=' signs. Quotes are stripped, a
    /// repeated key makes Add throw, and a piece with no '=' throws on keyValue[1].
    /// </summary>
    private Dictionary<string, string> SplitAuthFileds(string auth)
    {
        Dictionary<string, string> ret = new Dictionary<string, string>();
        string[] pairs = Regex.Split(auth, ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
        foreach (string pair in pairs)
        {
            string[] keyValue = pair.Trim().Split(new char[] { '=' }, 2);
            ret.Add(keyValue[0], keyValue[1].Replace("\"", string.Empty));
        }
        return ret;
    }
    /// <summary>
    /// Binary-body variant used by the firmware upload; its flow is the same as the string overload
    /// below.
    /// </summary>
    private IEnumerator _post(string path, byte[] data, Finished finished)
    {
        string url = urlBase + path;
        // A lowercased SSID starting with the checked prefix sends requests to urlTest instead; a
        // null SSID throws here.
        string wifiName = nativeHelper.GetWifiSSID().ToLower();
        if (wifiName.StartsWith("lorletix"))
        {
            url = urlTest + path;
        }

        WWW www = null;
        if (digestAuthHeader != null)
        {
            www = new WWW(url, data, digestAuthHeader);
        }
        else
        {
            www = new WWW(url, data);
        }

        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("error!");
            Debug.Log(www.text);

            Debug.LogError(www.error);

            string auth = DigestAuthenticate(www, "POST", path);
            Dictionary<string, string> header = new Dictionary<string, string>();
            header.Add("Authorization", auth);

            www.Dispose();
            www = new WWW(url, data, header);
            yield return www;

            if (string.IsNullOrEmpty(www.error))
            {
                digestAuthHeader = header;
                Debug.Log("Success");
                Debug.Log(www.text);
                finished(string.Empty, www.text);
            }
            else
            {
                Debug.LogError(www.error);
                finished(www.error, string.Empty);
            }

        }
        else
        {
            finished(string.Empty, www.text);
        }

        // Disposes whichever WWW is current; the first one was disposed before the retry replaced
        // it.
        www.Dispose();

    }



    /// <summary>
    /// String overload: encodes formData as UTF-8 and follows the same single-retry Digest flow;
    /// most commands go through it.
    /// </summary>
    private IEnumerator _post(string path, string formData, Finished finished)
    {
        string url = urlBase + path;
        string wifiName = nativeHelper.GetWifiSSID().ToLower();
        if (wifiName.StartsWith("lorletix"))
        {
            url = urlTest + path;
        }




        var data = System.Text.Encoding.UTF8.GetBytes(formData);

        WWW www = null;
        if (digestAuthHeader != null)
        {
            www = new WWW(url, data, digestAuthHeader);
        }
        else
        {
            www = new WWW(url, data);
        }

        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("error!");
            Debug.Log(www.text);

            Debug.LogError(www.error);

            string auth = DigestAuthenticate(www, "POST", path);
            Dictionary<string, string> header = new Dictionary<string, string>();
            header.Add("Authorization", auth);

            www.Dispose();
            www = new WWW(url, data, header);
            yield return www;

            if (string.IsNullOrEmpty(www.error))
            {
                digestAuthHeader = header;
                Debug.Log("Success");
                Debug.Log(www.text);
                finished(string.Empty, www.text);
            }
            else
            {
                Debug.LogError(www.error);
                finished(www.error, string.Empty);
            }

        }
        else
        {
            finished(string.Empty, www.text);
        }

        www.Dispose();

    }



    /// <summary>
    /// error is empty on success (null from the firmware helpers), and msg holds the response body.
    /// </summary>
    public delegate void Finished(string error, string msg);

    // A request went through: no request error, and the camera answered "succeed".
    public static bool Succeeded(string error, string msg)
    {
        // msg must parse to a JSON object with a "status" field; the comparison is an exact,
        // case-sensitive string match.
        return string.IsNullOrEmpty(error) && (Json.Deserialize(msg) as Dictionary<string, object>)["status"].Equals("succeed");
    }

    public void OnConnected()
    {

    }

    public void OpenRTSP()
    {

    }

    #region 





    public bool HasFrameUpdated()
    {
        return false;
    }




    public int GetRTVideoTexture()
    {
        return 0;
    }



    public bool IsRTStreamOpened()
    {
        return false;
    }


    /// <summary>
    /// 获取图片或视频的保存目录
    /// </summary>
    /// <returns>The storage directory.</returns>
    public string GetMediaPath()
    {
        // Makes sure <storage>/<productName>/<saveFolder>/preview exists, creating each level as
        // needed, and returns the saveFolder level rather than preview.
        string sdpath = nativeHelper.GetStorageDirectory();
        string dirPath = Path.Combine(sdpath, Application.productName);
        if (!Directory.Exists(dirPath))
        {
            Directory.CreateDirectory(dirPath);
        }

        string folderPath = Path.Combine(dirPath, saveFolder);
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }

        string previewPath = Path.Combine(folderPath, "preview");
        if (!Directory.Exists(previewPath))
        {
            Directory.CreateDirectory(previewPath);
        }
        return folderPath;
    }

    #endregion





    /// <summary>
    /// Sends {"command":"setParam","stream":"profile1","data":{"resolution":...}} to stream.cgi;
    /// the frame-rate and bit-rate setters below differ only in the data key and value type.
    /// </summary>
    public void SetResolution(string resolution, Finished finished)
    {
        Dictionary<string, object> obj = new Dictionary<string, object>();

        obj["command"] = "setParam";
        obj["stream"] = "profile1";


        Dictionary<string, string> data = new Dictionary<string, string>();
        data["resolution"] = resolution;

        obj["data"] = data;

        string postData = Json.Serialize(obj);
        Debug.Log("SetResolution:");
        Debug.Log(postData);
        StartCoroutine(_post("/cgi-bin/stream.cgi", postData, finished));

    }



    public void SetFrameRate(long frameRate, Finished finished)
    {

        Debug.Log("SetFrameRate " + frameRate);
        Dictionary<string, object> obj = new Dictionary<string, object>();
        obj["command"] = "setParam";
        obj["stream"] = "profile1";

        Dictionary<string, long> data = new Dictionary<string, long>();
        data["fps"] = frameRate;
        obj["data"] = data;

        string postData = Json.Serialize(obj);
        Debug.Log("SetFrameRate");
        Debug.Log(postData);
        StartCoroutine(_post("/cgi-bin/stream.cgi", postData, finished));

    }

    public void SetBitRate(long bitRate, Finished finished)
    {
        Dictionary<string, object> obj = new Dictionary<string, object>();
        obj["command"] = "setParam";
        obj["stream"] = "profile1";

        Dictionary<string, object> data = new Dictionary<string, object>();
        data["bitRate"] = bitRate;
        obj["data"] = data;
        string postData = Json.Serialize(obj);
        Debug.Log("SetBitRate");
        Debug.Log(postData);
        
        StartCoroutine(_post("/cgi-bin/stream.cgi", postData, finished));

    }


    public void GetStreamProfile1(Finished finished)
    {
        Dictionary<string, object> jo = new Dictionary<string, object>();
        jo.Add("command", "getParam");
        jo.Add("stream", "profile1");
        jo.Add("data", new string[] { });

        string postData = Json.Serialize(jo);
        Debug.Log("GetStreamProfile1");
        Debug.Log(postData);

        StartCoroutine(_post("/cgi-bin/stream.cgi", postData, finished));
    }



    public void GetStatus(Finished finished)
    {
        Dictionary<string, object> jo = new Dictionary<string, object>();
        jo.Add("command", "getStatus");
        jo.Add("data", new string[] { "sysInfo" });

        string postData = Json.Serialize(jo);
        Debug.Log("GetStatus");
        Debug.Log(postData);
        StartCoroutine(_post("/cgi-bin/status.cgi", postData, finished));

    }



    public void GetSDCardStatus(Finished finished)
    {
        // {"command":"getInfo"}
        var jo = new Dictionary<string, object>();
        jo.Add("command", "getInfo");

        string postData = Json.Serialize(jo);
        Debug.Log("getInfo");
        Debug.Log(postData);
        StartCoroutine(_post("/cgi-bin/storage.cgi", postData, finished));


    }

    /// <summary>
    /// 开始录像
    /// </summary>
    /// <param name="finished">Finished.</param>
    public void StartSDCardRecord(Finished finished)
    {
        // A SCHEDULE alarm rule whose action saves the stream to SD; FinishSDCardRecord sends the
        // same rule with enabled set to "0".
        string postData = "{\"command\":\"addAlarmRules\", \"data\":[ { \"token\": \"Realtek\", \"enabled\": \"1\", \"event_name\": \"SCHEDULE\", \"actions\": \"SAVESTREAM:SD\", \"schedule_type\": \"0\", \"schedule_time\": \"000000,000000,000000,000000,000000,000000,000000\" } ]}";

        StartCoroutine(_post("/cgi-bin/alarm.cgi", postData, finished));
    }





    /// <summary>
    /// 停止录像
    /// </summary>
    /// <param name="finished">Finished.</param>
    public void FinishSDCardRecord(Finished finished)
    {
        string postData = "{\"command\":\"addAlarmRules\", \"data\":[ { \"token\": \"Realtek\", \"enabled\": \"0\", \"event_name\": \"SCHEDULE\", \"actions\": \"SAVESTREAM:SD\", \"schedule_type\": \"0\", \"schedule_time\": \"000000,000000,000000,000000,000000,000000,000000\" } ]}";

        StartCoroutine(_post("/cgi-bin/alarm.cgi",postData, finished));
    }




    public void GetSDCardRecordStatus(Finished finished)
    {

    }


    public void resetDevice(Finished finished)
    {
        string postData = "{\"command\":\"reboot\"}";

        StartCoroutine(_post("/cgi-bin/reboot.cgi", postData, finished));
    }



    public void GetSoftApInfo(Finished finished)
    {
        var jo = new Dictionary<string, object>();
        jo.Add("command", "getInfo");
        jo.Add("data", new string[] { "softapInfo" });

        string postData = Json.Serialize(jo);
        Debug.Log("GetSoftApInfo");
        Debug.Log(postData);
        StartCoroutine(_post("/cgi-bin/network.cgi", postData, finished));
    }

    public void SetSoftApInfo(Dictionary<string, object> info, Finished finished)
    {
        var jo = new Dictionary<string, object>();
        jo.Add("command", "setInfo");

        var data = new Dictionary<string, object>();
        data.Add("softapInfo", info);
        jo.Add("data", data);

        string postData = Json.Serialize(jo);
        Debug.Log("SetInfo");
        Debug.Log(postData);
        StartCoroutine(_post("/cgi-bin/network.cgi", postData, finished));
    }


    public void SetTime(Finished finished)
    {
        DateTime d = System.DateTime.Now;
        // Sent as one hyphen-separated local-time string with no time zone.
        string time = d.ToString("yyyy-MM-dd-HH-mm-ss");//2014-11-12 9:20:50.123 2014-11-12 09:20:50.123 
        Debug.Log("设置时间:" + time);

        Dictionary<string, object> obj = new Dictionary<string, object>();
        obj.Add("command", "setTime");
        obj.Add("data", time);

        string postData = Json.Serialize(obj);

        StartCoroutine(_post("/cgi-bin/time.cgi", postData, finished));
    }



    /// <summary>
    /// Generic entry point for callers that build their own path and JSON body.
    /// </summary>
    public void Post(string path, string data, Finished finished)
    {
        StartCoroutine(_post(path, data, finished));
    }

    #region firmware update
    public delegate void ProgressCallback(long sent, long total);

    /// <summary>
    /// Uploads one slice, then recurses from the reply callback, so slices go out strictly one
    /// after another. Example: a 150000-byte file sends 65536, 65536, then 18928 bytes, the last
    /// slice shrunk because only 18928 remain. A cancel seen on entry closes the stream without
    /// calling finished. An error or a non-"succeed" status closes the stream and reports failure,
    /// and the stream is also closed after the last slice.
    /// </summary>
    private void _UploadSlice(long sliceSize, long sent, FileStream fileStream, ProgressCallback progress, Finished finished)
    {
        if (fwUpdateCanceled)
        {
            fileStream.Close();
            return;
        }

        if (fileStream.Length - sent < sliceSize)
        {
            sliceSize = fileStream.Length - sent;
        }

        byte[] bytes = new byte[sliceSize];
        fileStream.Read(bytes, 0, (int)sliceSize);

        StartCoroutine(_post("/cgi-bin/firmware.cgi", bytes, (string error, string msg) =>
          {
              if (!string.IsNullOrEmpty(error))
              {
                  Debug.LogError("post /cgi-bin/firmware.cgi " + error);
                  fileStream.Close();
                  if (finished != null)
                  {
                      finished(error, "firmware 更新失败 请重试");
                  }
              }
              else
              {
                  Debug.Log(msg);
                  var jo = Json.Deserialize(msg) as Dictionary<string, object>;
                  if (jo["status"].Equals("succeed"))
                  {
                      // sent advances only after the device confirms the slice, so progress counts
                      // confirmed bytes.
                      sent += sliceSize;
                      Debug.Log("upload percent: " + ((float)sent) / fileStream.Length);
                      if (progress != null)
                      {
                          progress(sent, fileStream.Length);
                      }
                      if (sent >= fileStream.Length)
                      {
                          Debug.Log("firmware 上传完成");
                          fileStream.Close();

                          if (finished != null)
                          {
                              finished(null, "firmware 上传完成");
                          }
                      }
                      else
                      {
                          _UploadSlice(sliceSize, sent, fileStream, progress, finished);
                      }
                  }
                  else
                  {
                      Debug.LogError("return status error");
                      fileStream.Close();

                      if (finished != null)
                      {
                          finished("return status error", "firmware 更新失败 请重试");
                      }
                  }
              }
          }));
    }



    /// <summary>
    /// Opens linux.bin from StreamingAssets, and File.OpenRead throws if it is missing. The slice
    /// chain owns the stream and closes it on completion, error or cancel.
    /// </summary>
    public void StartOTAUpdate(ProgressCallback progress, Finished finished)
    {
        string FilePath = UnityEngine.Application.streamingAssetsPath + "/linux.bin";

        FileStream fileStream = File.OpenRead(FilePath);
        Debug.Log("bin length: " + fileStream.Length);

        long sliceSize = 65536;
        long sent = 0;

        // Clears any earlier CancelUpate so a new upload can run.
        fwUpdateCanceled = false;

        _UploadSlice(sliceSize, sent, fileStream, progress, finished);
    }

    private bool fwUpdateCanceled = false;







    #endregion


    #region Burning
    /// <summary>
    /// Posts the same byte array again and again, adding its length to sent after each confirmation
    /// until sent reaches total. Example: 1000 bytes with total 2500 posts three times and ends
    /// with sent at 3000. A cancel stops it silently, and there is no stream to close.
    /// </summary>
    private void _Burning(byte[] bytes, long sent, long total, ProgressCallback progress, Finished finished)
    {

        if (fwUpdateCanceled)
        {
            return;
        }

        StartCoroutine(_post("/cgi-bin/firmware.cgi", bytes, (string error, string msg) =>
        {
            if (string.IsNullOrEmpty(error))
            {
                var jo = Json.Deserialize(msg) as Dictionary<string, object>;
                if (jo["status"].Equals("succeed"))
                {
                    sent += bytes.Length;

                    if (progress != null)
                    {
                        progress(sent, total);
                    }

                    if (sent >= total)
                    {
                        // 100 %


                        if (finished != null)
                        {
                            finished(null, "Burning完成，请等待设备重启");
                        }

                    }
                    else
                    {
                        _Burning(bytes, sent, total, progress, finished);
                    }
                }
                else
                {
                    Debug.LogError("return status error");

                    if (finished != null)
                    {
                        finished("return status error", "firmware 更新失败 请重试");
                    }
                }
            }
            else
            {
                // Transport errors are passed through unchanged, so finished must be non-null in
                // this branch.
                finished(error, msg);
            }

        }));

    }

    /// <summary>
    /// Runs the same sliced linux.bin upload as StartOTAUpdate.
    /// </summary>
    public void Burning(ProgressCallback progress, Finished finished)
    {
        StartOTAUpdate(progress, finished);
    }



    #endregion



    // Use this for initialization
    void Start()
    {
        // Seeds an empty Authorization value, so requests sent before any digest exchange carry
        // it; an error reply then starts the digest retry in _post.
        Dictionary<string, string> header = new Dictionary<string, string>();
        header.Add("Authorization", string.Empty);
        digestAuthHeader = header;
    }

    public void CancelUpate()
    {
        // Checked at the start of each slice or burn step. The POST already in flight still
        // completes, and its callback starts the next step, which then stops.
        fwUpdateCanceled = true;
    }

}
