/*
 * Implements an on/off switch whose thumb sits 31 units right of centre when on and 31 left when
 * off, with a matching label. OnTouched flips the state and raises onValueChanged. UpdatePosition
 * only redraws, so code can set isOn without firing listeners.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Switch : MonoBehaviour {

    [System.Serializable]
    public class OnValueChangedEvent : UnityEvent<bool> { };
    public OnValueChangedEvent onValueChanged;

    public Image thumb;
    public Text text;

    public bool isOn = false;
    public string ONText = "ON";
    public string OFFText = "OFF";
    private Vector3 targetPosition;

	// Use this for initialization
	void Start () {
        UpdatePosition();
        // Only the default English labels are replaced with localized ones; labels changed in the
        // inspector stay as given.
        if (ONText == "ON") {
            ONText = I18n.Instance.s("ON");
            OFFText = I18n.Instance.s("OFF");
            if (isOn) {
                text.text = ONText;
            } else {
                text.text = OFFText;
            }
        }
    }
	
	// Update is called once per frame
	void Update () {
	}

    public void OnTouched() {
        isOn = !isOn;

        UpdatePosition();
        onValueChanged.Invoke(isOn);
    }

    public void UpdatePosition() {
        var rectTransform = thumb.GetComponent<RectTransform>();
        var anchoredPosition = rectTransform.anchoredPosition;
        targetPosition = Vector3.zero;
        if (isOn) {
        	// The thumb's y position is kept; only x changes.
        	targetPosition = new Vector3(31, anchoredPosition.y);
            text.text = ONText;
        } else {
        	targetPosition = new Vector3(-31, anchoredPosition.y);
            text.text = OFFText;
        }
        rectTransform.anchoredPosition = targetPosition;
    }

   
}
