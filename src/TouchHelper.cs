/*
 * Tracks press and release on its object: the pointer handlers keep pointerDown true only between
 * a down and the following up, and raise onTouchedDown or onTouchedUp for listeners set in the
 * Inspector.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class TouchHelper : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public TouchedUpEvent onTouchedUp;

    public TouchedDownEvent onTouchedDown;

    public bool pointerDown;

    // Use this for initialization
    void Start()
    {
        // Starts released, so pointerDown reads false before any touch.
        pointerDown = false;
    }

    // Update is called once per frame
    void Update()
    {
    }


    public void OnPointerDown(PointerEventData eventData)
    {
        pointerDown = true;
        onTouchedDown.Invoke();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        pointerDown = false;
        onTouchedUp.Invoke();

    }

    /// <summary>
    /// 自定义GUI事件
    /// </summary>
    [System.Serializable]
    public class TouchedDownEvent : UnityEvent
    {
        
    }


    /// <summary>
    /// 自定义GUI事件
    /// </summary>
    [System.Serializable]
    public class TouchedUpEvent : UnityEvent
    {

    }

}
