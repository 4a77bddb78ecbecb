/*
 * A trim bar: its plus and minus buttons step CurrentValue by one within -maxValue..maxValue, show
 * it on the label and raise onValueChanged with the new value.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Seekbar : MonoBehaviour
{
	[System.Serializable]
	public class OnValueChangedEvent : UnityEvent<int> { }
	public OnValueChangedEvent onValueChanged = new OnValueChangedEvent();

	public Button plusButton;
	public Button minusButton;
	public Text valueText;
	public int maxValue = 10;

	private int currentValue;
	public int CurrentValue
	{
		get
		{
			return currentValue;
		}
		set
		{
			currentValue = value > maxValue ? maxValue : (value < -maxValue ? -maxValue : value);
			valueText.text = currentValue.ToString();
		}
	}

	void Start()
	{
		valueText.text = currentValue.ToString();
		plusButton.onClick.AddListener(() => Step(1));
		minusButton.onClick.AddListener(() => Step(-1));
	}

	private void Step(int step)
	{
		CurrentValue = currentValue + step;
		onValueChanged.Invoke(currentValue);
	}
}
