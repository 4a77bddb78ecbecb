/*
 * Each physics step converts the two joysticks into the four protocol bytes and passes them to
 * Drone.SendSignal. When the drone is beyond controlDistance from its reference point, the warning
 * text fades in instead and no signal is sent, so no thrust is applied. Every frame the elapsed
 * time, speed, height and distance are written to the labels.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DroneInputControl : MonoBehaviour {
	public Drone drone;
    public Joystick rightJoystick;
    public Joystick leftJoystick;
    public Text speedText;
    public Text heightText;
    public Text distanceText;
    public Text timeText;
    public Text warningText;

    private DateTime startTime;

    public float controlDistance = 300;

    private Color warningColor;
    // Use this for initialization
    void Start()
    {
        protocol = SYSAREN_Protocol.Instance;
        startTime = DateTime.Now;
        warningColor = warningText.color;
        // Keeps the Inspector colour for fading in and starts the warning fully transparent.
        warningText.color = new Color(warningColor.r, warningColor.g, warningColor.b, 0);
    }

    SYSAREN_Protocol protocol;


    // Update is called once per frame
    void Update()
    {
        TimeSpan time = DateTime.Now.Subtract(startTime);
        timeText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", time.Hours, time.Minutes, time.Seconds);
        speedText.text = string.Format("{0:F2}m/s", drone.speed / 4);
        heightText.text = string.Format("{0:F2}m", drone.heightFromLand / 4);
        distanceText.text = string.Format("{0:F2}m", drone.distance.magnitude / 4);
    }

    void FixedUpdate()
    {
        if (drone.distance.magnitude > controlDistance)
        {
            LeanTween.textColor(warningText.rectTransform,warningColor,0.3f);
        }
        else
        {
            LeanTween.textColor(warningText.rectTransform, new Color(warningColor.r, warningColor.g, warningColor.b, 0), 0.3f);

            // Axis -1..1 becomes 0..255 with truncation: a centred stick gives 127, the neutral
            // value SendSignal expects, and full deflection gives 255.
            protocol.AIL = (byte)((rightJoystick.Horizontal() + 1) / 2 * 255);
            protocol.ELE = (byte)((rightJoystick.Vertical() + 1) / 2 * 255);
            protocol.THR = (byte)((leftJoystick.Vertical() + 1) / 2 * 255);
            protocol.RUDD = (byte)((leftJoystick.Horizontal() + 1) / 2 * 255);
            drone.SendSignal(protocol);
        }
        
    }

    public void Reset()
    {
        startTime = DateTime.Now;
        // Left stick down gives THR 0, so the drone restarts without thrust; the right stick is
        // centred.
        leftJoystick.inputVector = new Vector2(0, -1.0f);
        leftJoystick.UpdatePosition(new Vector2(0, -1.0f));

        rightJoystick.inputVector = new Vector2(0, 0);

        // Kinematic while it is moved to the start pose, then back under physics.
        drone.GetComponent<Rigidbody>().isKinematic = true;
        drone.gameObject.transform.position = new Vector3(0, 6, 20);
        drone.gameObject.transform.rotation = Quaternion.identity;
        drone.GetComponent<Rigidbody>().AddForce(new Vector3(0, 0, 0));
        drone.GetComponent<Rigidbody>().isKinematic = false;

        Camera.main.transform.position = new Vector3(0, Camera.main.transform.position.y, 0);
    }

    
    public void Back()
    {
        LoadManager.instance.Back(true);
    }
}
