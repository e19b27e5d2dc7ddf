using UnityEngine;

/// <summary>
/// A wheel's trigger: tells the car when it enters or leaves the ice.
/// </summary>
public class Wheel : MonoBehaviour
{
    CarMovement car;

    private void Awake()
    {
        car = transform.parent.GetComponent<CarMovement>();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.tag == "Ice")
        {
            car.UpdateWheelsOnGround(1);
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.tag == "Ice")
        {
            car.UpdateWheelsOnGround(-1);
        }
    }
}
