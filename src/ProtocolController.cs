/*
 * The base of the drone protocol controllers: the control screen hands it its buttons, trim bars,
 * joystick groups, drawing area and data client, and forwards each button's tap to the virtual
 * handler below, which the JieLi and Realtek controllers override.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds only shared references and state plus empty virtual handlers, so a subclass gets behavior
/// solely by overriding, and any handler it leaves alone makes its button do nothing. Nothing here
/// assigns or reads the fields, so the scene or caller must fill them before a handler uses them.
/// </summary>
public class ProtocolController : MonoBehaviour
{
	public Button recordButton;
	public Button showHideButton;
	public Button landButton;
	public Button takeOffButton;
	public Button turnOutButton;
	public Button stopButton;
	public Button revButton;
	public Button vrButton;
	public Button noHeadButton;
	public Button gyroscopeButton;
	public Button speedButton;
	public Button gravityButton;
	public Button staticHeightButton;
	public Button sizeModeButton;
	public Button voiceButton;
	public Button drawingButton;
	public Button returnButton;

	public Text speechText;

	/// <summary>
	/// Each trim bar keeps an integer within its own -maxValue..maxValue (default -10..10) and
	/// reports steps through its own onValueChanged event.
	/// </summary>
	public Seekbar AILSeekbar;
	public Seekbar ELESeekbar;
	public Seekbar RUDDSeekbar;

	public GameObject gasJoystickGroup;
	public GameObject dirJoystickGroup;

	/// <summary>
	/// Holds points in the drawing area's local coordinates, cleared at each new touch, so its
	/// Points cover only the latest stroke.
	/// </summary>
	public UILineRenderer uiLineRenderer;
	public Image littleDrone;

	public CustomDataClient dataClient;

	/// <summary>
	/// Plain flags with no logic here; they change only where a subclass or another component
	/// writes them.
	/// </summary>
	public bool pause;
	public bool vrMode;
	public bool drawingMode;

	/// <summary>
	/// Paired open and close images for toggle buttons; this class never swaps them, so showing a
	/// toggle's state is left to the overriding handler.
	/// </summary>
	public Sprite openNoHeadSprite;
	public Sprite closeNoHeadSprite;
	public Sprite openGyroscopeSprite;
	public Sprite closeGyroscopeSprite;
	public Sprite openOneKeyReturnSprite;
	public Sprite closeOneKeyReturnSprite;
	public Sprite openStaticHeightSprite;
	public Sprite closeStaticHeightSprite;
	public Sprite openGravitySprite;
	public Sprite closeGravitySprite;
	public Sprite openPreviewSprite;
	public Sprite closePreviewSprite;
	public Sprite openDrawingSprite;
	public Sprite closeDrawingSprite;
	public Sprite openSpeechSprite;
	public Sprite closeSpeechSprite;
	public Sprite openTurnOut;
	public Sprite closeTurnOut;

	public virtual void TakeOff()
	{
	}

	public virtual void Land()
	{
	}

	public virtual void TurnOut()
	{
	}

	public virtual void Stop()
	{
	}

	public virtual void OnPhotoClick(Button button)
	{
	}

	public virtual void OnRecordClick(Button button)
	{
	}

	public virtual void OnPreviewClick(Button button)
	{
	}

	/// <summary>
	/// Unlike the other handlers, this one receives the new hidden state instead of the tapped
	/// button.
	/// </summary>
	public virtual void OnControlWrapperHide(bool isHide)
	{
	}

	public virtual void OnStaticHeightClick(Button button)
	{
	}

	public virtual void OnGravityClick(Button button)
	{
	}

	public virtual void OnRevButtonClick(Button button)
	{
	}

	public virtual void OnVRButtonClick(Button button)
	{
	}

	public virtual void OnNoHeadButtonClick(Button button)
	{
	}

	public virtual void OnGyroscopeButtonClick(Button button)
	{
	}

	public virtual void OnSpeedButtonClick(Button button)
	{
	}

	public virtual void OnSizeModeButtonClick(Button button)
	{
	}

	public virtual void OnDrawingModeButtonClick(Button button)
	{
	}

	public virtual void OnVoiceButtonClick(Button button)
	{
	}

	public virtual void OnReturnBackButtonClick(Button button)
	{
	}
}
