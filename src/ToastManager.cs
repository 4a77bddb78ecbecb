/*
 * Queues toast messages and shows them one at a time from a single instance that survives scene
 * loads. Update shows the head of the queue whenever no toast is up; isShown is cleared by the
 * OnToastHide notification.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class ToastManager : MonoBehaviour {

    public GameObject toastPrefab;

    private static ToastManager instance;
    public static ToastManager Instance
    {
        get
        {
            return instance;
        }
    }


    private bool isShown;
    List<ToastConfig> toastConfigs = new List<ToastConfig>();

    
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        // Instance stays null until this Awake runs.
        instance = this;
    }
    
    void OnEnable()
    {
        NotificationCenter.Instance.AddObserver("OnToastHide", delegate (string name, object data) { isShown = false; });
    }

    // Update is called once per frame
    void Update () {
        if (!isShown)
        {
            if (toastConfigs.Count > 0)
                ShowToast(); 
        }
    }

    public void EnqueueToast(string text, float duration)
    {
        // Duplicates are checked only against waiting messages; the one on screen is already
        // removed, so the same text can queue again.
        for (int i = 0; i < toastConfigs.Count; i++)
        {
            if(toastConfigs[i].msg.Equals(text))
            {
                return;
            }
        }
        ToastConfig config = new ToastConfig();
        config.msg = text;
        config.duration = duration;
        toastConfigs.Add(config);
    }

    private class ToastConfig
    {
        public string msg;
        public float duration;
    }

    private void ShowToast()
    {
        if(toastConfigs.Count > 0)
        {
            ToastConfig config = toastConfigs[0];
            toastConfigs.RemoveAt(0);
            GameObject toastObject = Instantiate(toastPrefab);
            Toast toast = toastObject.GetComponent<Toast>();
            toastObject.GetComponentInChildren<Text>().text = config.msg;
            toast.Show(config.duration);
            // Blocks further toasts until the OnToastHide notification clears it.
            isShown = true;
        }       
    }



}
