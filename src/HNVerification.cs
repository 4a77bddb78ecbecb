/*
 * Runs a handshake over CustomDataClient's UDP link. Start opens the socket, subscribes to
 * received packets and fills ten random check bytes. While not verified, Update sends those bytes
 * each frame, encrypted with the app key behind an 0xAA byte, until the first 0xAA reply has been
 * checked. Incoming 0xAA replies are compared with the plain check bytes. 0xBB packets are
 * decrypted with the hardware key and sent back with an 0xBB prefix, and 0xCC marks the upload
 * side done. Once a matching 0xAA and an 0xCC have both arrived, FinishedVerificaiton sets the
 * flags and notifies listeners. The static g_isVerificationOk makes later instances skip the whole
 * handshake.
 */
using UnityEngine;
using System.Net.Sockets;
using System.Security.Cryptography;
using UnityEngine.Events;
using System;

public class HNVerification : MonoBehaviour {

    public CustomDataClient dataClient;

    [Serializable]
    public class OnVerifySuccess : UnityEvent { }
    public OnVerifySuccess m_OnVerifySucess;

    private bool mIsUpLoadOk;
    private bool mIsDownLoadOk;
    /// <summary>
    /// Static guard so a repeated 0xAA or 0xCC after success does not finish the handshake a second
    /// time.
    /// </summary>
    public static bool mIshaveOk;
    private bool mIsAppVerificationOk;
    private static bool g_isVerificationOk;
    /// <summary>
    /// Time.time of the last finish, used to limit how often the notification is posted.
    /// </summary>
    private float cost = 0;

    private byte appKey1 = 0xe2;
    private byte appkey2 = 0x62;
    private byte hardwareKey1 = 0xa1;
    private byte hardwarekey2 = 0xc5;

    /// <summary>
    /// Generated once in Start and reused for every send, including after a reset.
    /// </summary>
    private byte[] checkData = new byte[10];

    public string[] ssids;

    void Start () {
        // Already verified: no socket is opened and no listener is added.
        if (g_isVerificationOk) {
            return;
        }
        dataClient.InitSocket ();
        dataClient.m_OnCheckRecvEvent.AddListener (OnRecvCheckData);

        //准备发送的校验数据
        using (RandomNumberGenerator rng = RandomNumberGenerator.Create ()) {
            rng.GetBytes (checkData);
        }
        Debug.Log ("开始验证！！！！！！");
    }
    public void OnNetworkStateChanged() {
        String ssid=GetComponent<NativeHelper> ().GetWifiSSID();
        Debug.Log("网络切换到" + ssid);
        // Clearing mIsAppVerificationOk and g_isVerificationOk makes Update resume sending the
        // same check bytes.
        ResetVerfication();
        bool b=false;
        foreach (string item in ssids) {
            if (ssid.Contains(item)){
              b=true;
            }
        }
    }

    private void ResetVerfication() {
        mIsUpLoadOk = false;
        mIsDownLoadOk = false;
        mIshaveOk = false;
        mIsAppVerificationOk = false;
        g_isVerificationOk = false;
    }

    private void OnRecvCheckData (byte [] data) {
        // The first byte is the command. The 0xAA and 0xBB branches read ten bytes after it, so
        // those packets need at least 11 bytes.
        byte orderCode = data [0];

        Debug.Log ("收到数据啦啦啦啦啦啦啦");

        if (orderCode == 0xaa) {

            Debug.Log ("接收到AA");

            //将校验数据保存起来
            byte [] myData = new byte [10];
            for (int i = 0; i < myData.Length; i++) {
                myData [i] = data [i + 1];
            }

            //判断校验是否通过
            bool check = CheckCheckDadta (myData);

            if (check) {
                mIsDownLoadOk = true;
                // Each branch checks both flags, so 0xAA and 0xCC may arrive in either order.
                if (mIsDownLoadOk&&mIsUpLoadOk&&!mIshaveOk) {
                    FinishedVerificaiton();
                }
            }
        }

        if (orderCode == 0xbb) {


            byte[] udpserverdata=new byte[10];
            byte[] sendServerdata=new byte[11];
            String log="接收到BB转码前：";
            for (int i=0;i<11;i++) {
              log+=data[i] + ",";
            }
            Debug.Log(log);
            for (int i = 0; i < udpserverdata.Length; i++) {
                udpserverdata[i] = data[i + 1];
            }

            // Whatever Decrypt returns is copied after the 0xBB byte, and sendServerdata leaves
            // room for at most ten bytes.
            Cipher cipher = new Cipher(hardwareKey1, hardwarekey2);
            byte[] sendcememberStatusData = cipher.Decrypt(udpserverdata);
            //发送服务器数据
            
            sendServerdata[0]=0xbb;
            log = "接收到BB转码后：";
            for (int i = 0; i < sendcememberStatusData.Length; i++)
            {
                sendServerdata[i + 1] = sendcememberStatusData[i];
                log += sendcememberStatusData[i] + ",";
            }
            
            Debug.Log(log);
            dataClient.Send(sendServerdata);
        }

        if (orderCode == 0xcc) {

            Debug.Log ("接收到CC");

            mIsUpLoadOk = true;

            if (mIsDownLoadOk&&mIsUpLoadOk&& !mIshaveOk) {
                FinishedVerificaiton ();
            }
        }
    }

    private bool CheckCheckDadta (byte [] mcheckdata) {
        string log1="sendcheck1";
        string log2="sendcheck2";
        bool isRight = true;
        // The loop keeps going after a mismatch so that both logs hold all ten bytes.
        for (int i = 0; i < mcheckdata.Length; i++) {
            if (mcheckdata [i] != checkData [i]) {
                isRight = false;
            }
           
            log1=log1+"x"+mcheckdata[i];

            log2=log2+"x"+checkData[i];
        }
        // Set whether or not the bytes match, so Update stops resending after the first 0xAA
        // reply.
        mIsAppVerificationOk=true;
        Debug.Log(log1);
        Debug.Log(log2);
        return isRight;
    }

    public void SendCheckData () {
      String log="mytestsend";
        for (int i=0;i<10;i++) {
            log=log+"x"+checkData[i];
        }
        Debug.Log(log);
        Cipher cipher = new Cipher (appKey1, appkey2);
        byte[] orders = cipher.Encrypt(checkData);
        // The datagram is 0xAA followed by the first ten bytes returned by Encrypt.
        byte[] sendData = new byte[11];
        sendData[0]=0xaa;
        for (int i=1;i<11;i++) {
          sendData[i]=orders[i-1];
        }
        dataClient.Send (sendData);
    }

    private void FinishedVerificaiton () {
        App.isVerficationOK = true;
        mIshaveOk = true;
        g_isVerificationOk = true;

        if (m_OnVerifySucess != null) {
            Debug.Log ("验证成功！");
            m_OnVerifySucess.Invoke ();
        }
// Listeners above always run, but the post is skipped if the last finish was within one second.
// Since cost starts at 0, a finish at Time.time 0.6 gives 0.6 − 0 ≤ 1, so it only records 0.6; a
// finish at 5.0 posts.
if(Time.time-cost<=1){
                  cost = Time.time;
       return;

}        cost = Time.time;

        NotificationCenter.Instance.Post ("HNVerification", null);
    }

    // Update is called once per frame
    void Update () {
        if (g_isVerificationOk) {
            return;
        }

        // Sends once per frame until an 0xAA reply has been checked.
        if (!mIsAppVerificationOk) {
            SendCheckData ();
        }
    }

}
