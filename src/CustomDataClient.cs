/*
 * Exchanges UDP datagrams with a device whose address and port depend on App.hardware. A
 * background send thread sends the current `data` string every `duration` seconds, once a socket
 * exists and `pause` is off. Send(byte[]) sends one-off datagrams directly. A receive thread polls
 * the socket and queues a copy of each datagram, and Update drains that queue on the main thread
 * and raises m_OnCheckRecvEvent for each packet. Every socket use on the three threads happens
 * under the `received` lock. InitSocket must run before anything is sent or received, and
 * CloseSocket stops the receive loop.
 */
using UnityEngine;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Threading;
using System;
using UnityEngine.Events;
using System.Collections.Generic;

public class CustomDataClient : MonoBehaviour {

    private EndPoint endPoint;
    private Socket socket;

    private Thread sendThread;
    private Thread receiveThread;
    // The datagrams received and not yet handed on by Update; its lock also guards the socket.
    private Queue<byte[]> received = new Queue<byte[]> ();
    /// <summary>
    /// Seconds between periodic sends: 0.05 becomes a 50 ms sleep per loop, so about 20 sends per
    /// second.
    /// </summary>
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
        androidThread = new Thread (SendLoop);
        isStared = true;
        androidThread.Start ();
    }

    private void OnDisable () {
        isStared = false;
        RunningFlag = false;
        Debug.Log ("多线程停止退出");
    }

    private void SendLoop () {
        // A loop ends when isStared is cleared or when androidThread points to a newer thread, so
        // the loop started in Start exits after InitSocket starts its own.
        while (isStared && androidThread == Thread.CurrentThread) {
            Thread.Sleep ((int) (duration * 1000.0f));
            lock (received) {
                if (isInited && !pause) {
                    // The string is encoded again on every tick, so a Send(string) call changes
                    // the payload from the next iteration on.
                    byte [] bytes = Encoding.Default.GetBytes (data);
                    socket.SendTo (bytes, bytes.Length, SocketFlags.None, endPoint);
                }
            }
        }
    }

    // Update is called once per frame: hands the datagrams received since the last frame to the listeners
    void Update () {
        // The lock is held only while dequeuing, so listeners run without blocking the socket
        // threads. The loop returns once the queue is empty.
        while (true) {
            byte [] packet;
            lock (received) {
                if (received.Count == 0) {
                    return;
                }
                packet = received.Dequeue ();
            }
            if (m_OnCheckRecvEvent != null) {
                m_OnCheckRecvEvent.Invoke (packet);
            }
        }
    }

    bool RunningFlag = false;

    public void OnConnected () {
        InitSocket ();
    }

    public void InitSocket () {
        // Any other hardware type returns before the old socket is closed, so the previous state
        // stays unchanged.
        if (App.hardware == HardwardType.JieLi) {
            endPoint = new IPEndPoint (IPAddress.Parse (App.JL_DATA_ADDRESS), App.JL_DATA_PORT);
        } else if (App.hardware == HardwardType.Realtek) {
            endPoint = new IPEndPoint (IPAddress.Parse (App.REALTEK_DATA_ADDRESS), App.REALTEK_DATA_PORT);
        } else {
            return;
        }

        // CloseSocket clears RunningFlag, which is set again below. An old receive thread still
        // exits because receiveThread is replaced.
        CloseSocket ();
        socket = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        isInited = true;
        isStared = false;

        androidThread = new Thread (SendLoop);
        isStared = true;
        androidThread.Start ();

        RunningFlag = true;
        receiveThread = new Thread (ReceiveHandle);
        receiveThread.Start ();
    }

    /// <summary>
    /// Polls instead of blocking. Monitor.Wait releases the lock for up to 200 ms so the other
    /// threads can use the socket, and nothing here pulses the queue, so each wait runs its full
    /// time.
    /// </summary>
    void ReceiveHandle () {
        byte [] buffer = new byte [1024];
        EndPoint from = new IPEndPoint (IPAddress.Any, 0);
        while (RunningFlag && receiveThread == Thread.CurrentThread) {
            lock (received) {
                if (socket == null || socket.Available < 1) {
                    Monitor.Wait (received, 200);
                    continue;
                }

                int length = socket.ReceiveFrom (buffer, ref from);

                Debug.Log ("收到Socket数据！！！");

                // The shared buffer is reused, so each datagram is copied into an array of its
                // exact length: an 11-byte datagram yields an 11-byte packet.
                byte [] packet = new byte [length];
                Array.Copy (buffer, packet, length);
                received.Enqueue (packet);
            }
        }
    }

    /// <summary>
    /// Only replaces the payload; the send loop transmits it on its next tick.
    /// </summary>
    public void Send (string data) {
        this.data = data;
    }
    public void Send (byte[] data) {
        Debug.Log("Send: " + data);
        lock (received) {
            socket.SendTo (data, data.Length, SocketFlags.None, endPoint);
        }
    }


    /// <summary>
    /// Clearing isInited stops periodic sends, but the send loop itself keeps running until
    /// isStared changes.
    /// </summary>
    public void CloseSocket () {
        lock (received) {
            if (socket != null) {
                socket.Close ();
                socket = null;
                isInited = false;
                RunningFlag = false;
            }
        }
    }
}
