/*
 * Drives the car with Rigidbody2D forces while a game runs. Every physics step pushes it forward
 * and turns it by h, which ramps toward +1 while input is held and toward -1 when it is released.
 * Each full swing of h restarts a coroutine that raises and lowers realdriftForce.
 * UpdateWheelsOnGround slows the car when few wheels touch, and with none it crashes: a respawn in
 * the tutorial, otherwise the game ends. Hitting a child of an Obstacle-tagged object raises
 * onObstacleDestroy, and fish triggers report a catch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(PolygonCollider2D))]
[RequireComponent(typeof(Rigidbody2D))]
public class CarMovement : MonoBehaviour
{
    public float acceleration;
    public float steering;
    public float steeringAcceleration;
    public float driftForceCf;
    public float driftForceAcceleration;

    /// <summary>
    /// Steering value kept in [-1, 1]; the torque each step is h * steering.
    /// </summary>
    public float h;

    public Transform shadow;
    public float shadowDist;

    float realdriftForce;

    public delegate void OnObstacleDestroy(GameObject obstacle);
    public OnObstacleDestroy onObstacleDestroy;

    bool steeringRight;

    Rigidbody2D rb;
    GameController gameController;

    bool gameStarted;

    int numberOfWheelsOnGround;

    bool waitingTillDeath;

    private void Awake()
    {
        gameController = FindObjectOfType<GameController>();
        // Subscribing in Awake means the handler is attached before any Start method runs.
        gameController.OnGameStart += OnGameStart;
    }

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();

        realdriftForce = driftForceCf;
    }

    private void Update()
    {
        // The shadow sits shadowDist units toward the lower right of the car along (0.707,
        // -0.707), whatever the car's rotation.
        shadow.position = (transform.position + new Vector3(1, -1, 0).normalized * shadowDist);
    }

    public void OnGameStart()
    {
        StartCoroutine(SteeringHolder());
    }

    IEnumerator SteeringHolder()
    {
        // Steering is zeroed for the first second after the start, so the car only drives forward,
        // and the saved value is then written back even if WaitTillDeath changed steering
        // meanwhile.
        float tmp = steering;
        steering = 0;
        yield return new WaitForSeconds(1f);
        steering = tmp;
    }

    void FixedUpdate()
    {
        if (gameController.gameStarted)
        {
            if (Input.GetButton("Jump") || Input.touchCount > 0)
            {
                // Each step moves h by 2/steeringAcceleration, so a full swing from -1 to 1 takes
                // steeringAcceleration steps; e.g. 20 gives 0.1 per step. A step can pass 1
                // slightly, and the clamp below removes that.
                if (h < 1)
                {
                    h += 2 / steeringAcceleration;
                }

                // Passing 0.95 while steeringRight is set marks a completed swing. Stopping the
                // coroutine by name first keeps a single ramp running. Flipping steeringRight
                // makes the next restart wait for a swing back past -0.95.
                if (h > 0.95f && steeringRight)
                {
                    StopCoroutine("changeDriftForce");
                    StartCoroutine("changeDriftForce");

                    steeringRight = false;
                }

                if (h > 1)
                {
                    h = 1;
                }
            }
            else
            {
                if (h > -1)
                {
                    h -= 2 / steeringAcceleration;
                }

                if (h < -0.95f && !steeringRight)
                {
                    StopCoroutine("changeDriftForce");
                    StartCoroutine("changeDriftForce");

                    steeringRight = true;
                }

                if (h < -1)
                {
                    h = -1;
                }
            }

            // Force follows the car's local up axis, so it always accelerates the way it faces.
            Vector2 up = transform.up * acceleration;
            rb.AddForce(up);
            rb.AddTorque(h * steering);
        }
    }

    /// <summary>
    /// Raises realdriftForce to at least 2, then lowers it back to driftForceCf or below, in steps
    /// of (2 - driftForceCf)/driftForceAcceleration every 0.01 s; e.g. 1 and 10 give 0.1 per step,
    /// about 10 steps each way.
    /// </summary>
    IEnumerator changeDriftForce()
    {
        while (realdriftForce < 2)
        {
            realdriftForce += (2 - driftForceCf) / driftForceAcceleration;
            yield return new WaitForSeconds(0.01f);
        }

        while (realdriftForce > driftForceCf)
        {
            realdriftForce -= (2 - driftForceCf) / driftForceAcceleration;
            yield return new WaitForSeconds(0.01f);
        }
    }

    private void OnCollisionEnter2D(Collision2D coll)
    {
        // Only objects whose parent is tagged Obstacle count; the struck object itself, not its
        // parent, goes to the listeners.
        if(coll.transform.parent && coll.transform.parent.gameObject.tag == "Obstacle")
        {
            if (onObstacleDestroy != null)
            {
                onObstacleDestroy(coll.gameObject);
            }
        }
    }

    public void UpdateWheelsOnGround(int addition)
    {
        // At two or fewer wheels during a game one WaitTillDeath starts; waitingTillDeath blocks
        // more starts until it resolves.
        numberOfWheelsOnGround += addition;
        
        if(numberOfWheelsOnGround <= 2 && !waitingTillDeath && gameController.gameStarted)
        {
            waitingTillDeath = true;
            StartCoroutine("WaitTillDeath");
        }
    }

    /// <summary>
    /// Quarters acceleration and steering, then checks every frame: more than two wheels restores
    /// the saved values and cancels, and zero wheels crashes the car after 0.1 s.
    /// </summary>
    IEnumerator WaitTillDeath()
    {
        float tmpAcc = acceleration;
        float tmpSteering = steering;

        acceleration = acceleration / 4;
        steering = steering / 4;

        while(numberOfWheelsOnGround > 0)
        {
            if(numberOfWheelsOnGround > 2)
            {
                acceleration = tmpAcc;
                steering = tmpSteering;
                waitingTillDeath = false;
                break;
            }

            yield return null;
        }

        // After the break the count is above two, so this branch is skipped.
        if(numberOfWheelsOnGround == 0)
        {
            yield return new WaitForSeconds(0.1f);
            acceleration = 0;
            steering = 0;
            rb.velocity = Vector3.zero;

            GetComponent<AudioSource>().Play();
            GetComponent<Animation>().Play("CarCrash");
            // In the tutorial the inputs are restored before the one-second pause, and
            // waitingTillDeath is cleared only after Respawn, so no second crash begins meanwhile;
            // otherwise the car stays stopped and the flag stays set.
            if (gameController.isTutorial)
            {
                acceleration = tmpAcc;
                steering = tmpSteering;

                yield return new WaitForSeconds(1f);

                Respawn();

                waitingTillDeath = false;
            }
            else
            {
                gameController.EndGame();
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if(other.gameObject.tag == "JumpFish")
        {
            gameController.FishCaught();
            // The trigger sits on a child, so destroying its parent removes the whole fish.
            Destroy(other.transform.parent.gameObject);
        }
    }

    void Respawn()
    {
        // Fixed respawn point at (-5, -5) with z -1, facing the default direction; velocity was
        // already zeroed before the crash.
        transform.position = new Vector3(-5, -5, -1);
        transform.eulerAngles = Vector3.zero;

        GetComponent<Animation>().Play("RespawnCar");
    }
}
