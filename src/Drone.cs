/*
 * Turns SYSAREN_Protocol channel bytes into forces and rotation on the drone's Rigidbody: THR
 * lifts it, RUDD turns it, and AIL and ELE push and tilt it. FixedUpdate refreshes distance and
 * heightFromLand, which DroneInputControl displays and uses for its range check, while sound,
 * animation and ground smoke follow the thrust.
 */
using UnityEngine;

public class Drone : MonoBehaviour {

	public Animation droneAnimation;
    public float maxForce = 20;
    public float forceScale = 1;
    public float minSpeed = -20;
    public float maxSpeed = 20;
    public float speedScale = 1;

    /// <summary>
    /// Negated while descending, so a falling drone reads below zero.
    /// </summary>
    public float speed
    {
        get
        {
            if (rigidBody.velocity.y < 0)
            {
                return -rigidBody.velocity.magnitude;
            }
            return rigidBody.velocity.magnitude;
        }
    }

    private Rigidbody rigidBody;
    private float balanceForce;
    public AudioSource audioLoopSource;
    public AudioSource audioHitGrassSource;
    public ParticleSystem smokeParticle;

    // Use this for initialization
    void Awake()
    {
        rigidBody = GetComponent<Rigidbody>();
        Debug.Log("Gravity " + Physics.gravity.y);
        // Thrust that exactly cancels the weight; gravity's y is negative, so for mass 1 and
        // gravity -9.81 this is 9.81.
        balanceForce = rigidBody.mass * -Physics.gravity.y;
        // Replaces whatever was assigned in the Inspector with the AudioSource on this object.
        audioLoopSource = GetComponent<AudioSource>();
    }

    void FixedUpdate()
    {
        distance = this.transform.position - new Vector3(0, 15, 0);
        //处理高度
        RaycastHit hit;
        if (Physics.Raycast(this.transform.position, this.transform.TransformDirection(Vector3.down), out hit))
        {
            // Left unchanged when the ray hits nothing, so the last height stays on show.
            heightFromLand = hit.distance-1;
        }
    }

    public float heightFromLand;
    public Vector3 distance;
    //数据输入
    public Transform terrainTransform;
    public void SendSignal(SYSAREN_Protocol protocol)
    {
        float fullThrottleForce = this.balanceForce * 2;
        //处理升降
        float throttle = protocol.THR * 1f / 255;
        // THR 0..255 maps to 0..2 times the weight, so about 128 hovers and 255 gives a net lift
        // equal to the weight.
        float force = throttle * fullThrottleForce;
        rigidBody.AddForce(Vector3.up * force);
        audioLoopSource.volume = throttle;

        if (force>0)
        {
            droneAnimation.CrossFade("Fly");
            if (!audioLoopSource.isPlaying)
            {
                audioLoopSource.Play();
            }
            

        }
        else
        {
            droneAnimation.CrossFade("Stop");
            if (audioLoopSource.isPlaying)
            {
                audioLoopSource.Stop();
            }
        }



        float angle = rigidBody.rotation.eulerAngles.y;
        // Turns one degree per call whatever the deflection, and 127 holds heading. The angle is
        // only applied by MoveRotation below, so the drone does not turn at zero thrust.
        if (protocol.RUDD > 127)
        {
            angle++;
        }
        else if (protocol.RUDD < 127)
        {
            angle--;
        }
        //处理前进前退
        if (force>0)
        {
            float vPercent = (protocol.AIL-127)*1f/127;
            float hPercent = (protocol.ELE-127) * 1f / 127;
            //这里处理为，在一个方向上都有信号，取大，
            if (Mathf.Abs(vPercent) > Mathf.Abs(hPercent) && Mathf.Abs(hPercent) < 0.2f)
            {
                hPercent = 0;
            }
            if (Mathf.Abs(hPercent) > Mathf.Abs(vPercent) && Mathf.Abs(vPercent) < 0.2f)
            {
                vPercent = 0;
            }
            float forceMag = balanceForce * 0.5f;
            Vector3 v = new Vector3(vPercent * forceMag, 0, 0);
            Vector3 h = new Vector3(0, 0, hPercent * forceMag);

            v = Quaternion.AngleAxis(angle, Vector3.up) * v;
            h = Quaternion.AngleAxis(angle, Vector3.up) * h;

            // Physics no longer turns the body; tilt is set directly, up to 20 degrees at full
            // stick, with signs flipped for headings in (90, 270].
            rigidBody.freezeRotation = true;
            rigidBody.AddForce(v);
            rigidBody.AddForce(h);
            
            if ((angle > 90 && angle <= 270))
            {
                rigidBody.MoveRotation(Quaternion.Euler(-h.z / forceMag * 20, angle, v.x / forceMag * 20));
            }
            else
            {
                rigidBody.MoveRotation(Quaternion.Euler(h.z / forceMag * 20, angle, -v.x / forceMag * 20));
            }

            
           

            smokeParticle.transform.position = new Vector3(this.transform.position.x, smokeParticle.transform.position.y, this.transform.position.z); 
            float dis = Mathf.Infinity;
            RaycastHit smokeHit;
            if (Physics.Raycast(this.transform.position, this.transform.TransformDirection(Vector3.down), out smokeHit))
            {
                dis = smokeHit.distance;
            }
            // Smoke plays only within 5 units of the ground; with no ground hit, dis stays
            // infinite and the smoke stops.
            if (dis < 5)
            {
                if (!smokeParticle.isPlaying)
                {
                    smokeParticle.Play();
                }
            }
            else
            {
                if (smokeParticle.isPlaying)
                {
                    smokeParticle.Stop();
                }
            }
        }
        else
        {
            if (smokeParticle.isPlaying)
            {
                smokeParticle.Stop();
            }
        }

    }


    void OnCollisionEnter(Collision collision)
    {
        Debug.Log("v: "+collision.relativeVelocity);
        // Lerp clamps, so an upward relative velocity of 1 or more gives full volume and 0 or less
        // gives silence.
        audioHitGrassSource.volume = Mathf.Lerp(0,1, collision.relativeVelocity.y / 1.0f);
        audioHitGrassSource.Play();
    }
}
