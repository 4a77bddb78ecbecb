using UnityEngine;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Threading;
using System;
using UnityEngine.Events;

public class CustomDataClient : MonoBehaviour {

    private EndPoint endPoint;
    private Socket socket;

    private Thread sendThread;
    public float duration = 0.05f;
    public bool isInited = false;
    public Thread androidThread;
    public bool isStared = false;

    public string data;
    public bool pause;
    bool isSendData = false;

    [Serializable]
    public class OnRecvEvent : UnityEvent<int, int> { }
    public OnRecvEvent m_OnRecvEvent;

    [Serializable]
    public class OnCheckRecvEvent : UnityEvent<byte[]> { }
    public OnCheckRecvEvent m_OnCheckRecvEvent;

    // Use this for initialization
    void Start () {
        androidThread = new Thread (newThread);
        isStared = true;
        androidThread.Start ();
    }

    private void OnDisable () {
        isStared = false;
        RunningFlag = false;
        Debug.Log ("多线程停止退出");
    }

    private void newThread () {
        while (isStared && androidThread == Thread.CurrentThread) {
            Thread.Sleep ((int) (duration * 1000.0f));
            if (isInited && !pause) {
                byte [] bytes = Encoding.Default.GetBytes (data);
                socket.SendTo (bytes, bytes.Length, SocketFlags.None, endPoint);
            }
        }
    }

    // Update is called once per frame
    void Update () {

    }

    bool RunningFlag = false;

    public void OnConnected () {
        InitSocket ();
    }

    public void InitSocket () {
        if (App.hardware == HardwardType.JieLi) {
            endPoint = new IPEndPoint (IPAddress.Parse (App.JL_DATA_ADDRESS), App.JL_DATA_PORT);
        } else if (App.hardware == HardwardType.Realtek) {
            endPoint = new IPEndPoint (IPAddress.Parse (App.REALTEK_DATA_ADDRESS), App.REALTEK_DATA_PORT);
        } else {
            return;
        }

        socket = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        isInited = true;
        isStared = false;

        androidThread = new Thread (newThread);
        isStared = true;
        androidThread.Start ();

        RunningFlag = true;
        Thread t = new Thread (ReceiveHandle);
        t.Start ();
    }

    void ReceiveHandle () {
        byte [] buffer = new byte [1024];
        while (RunningFlag) {
            if (socket == null || socket.Available < 1) {
                Thread.Sleep (200);
                continue;
            }

            int recive = socket.ReceiveFrom (buffer, ref endPoint);

            Debug.Log ("收到Socket数据！！！");

            if (m_OnCheckRecvEvent != null) {
                m_OnCheckRecvEvent.Invoke (buffer);
            }
        }
    }

    public void Send (string data) {
        this.data = data;
    }
    public void Send (byte[] data) {
        Debug.Log("Send: " + data);
        byte[] bytes = data;
        socket.SendTo (bytes, bytes.Length, SocketFlags.None, endPoint);
    }


    public void CloseSocket () {
        if (socket != null) {
            socket.Close ();
            socket = null;
            isInited = false;
        }
    }
}
