/*
 * Reports press and release on the object it is attached to: the pointer handlers set pointerDown
 * and raise onTouchedDown or onTouchedUp, logging each, so other code can poll whether the control
 * is held.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class SliderExt : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{


    /// <summary>
    /// Both event types are serializable UnityEvent subclasses, so listeners can be wired in the
    /// Inspector.
    /// </summary>
    public TouchedUpEvent onTouchedUp;
    public TouchedDownEvent onTouchedDown;

    public bool pointerDown;

    // Use this for initialization
    void Start()
    {
        pointerDown = false;
    }

    // Update is called once per frame
    void Update()
    {
    }


    public void OnPointerDown(PointerEventData eventData)
    {
        Debug.Log("OnPointerDown");
        pointerDown = true;
        onTouchedDown.Invoke();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Debug.Log("OnPointerUp");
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
