/*
 * Sets the sliding sound's volume from the angle between velocity and facing: 0 along
 * transform.up, volumeRange sideways, twice that backwards.
 */
using UnityEngine;

public class IceSlide : MonoBehaviour
{
    public AudioSource audioSource;

    Rigidbody2D rb;
    public float volumeRange;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
    }

    private void Update()
    {
        // A body at rest gets zero volume.
        if(rb.velocity != Vector2.zero)
        {
            float angle = Vector3.Angle(transform.up, rb.velocity);

            audioSource.volume = (angle / 90) * volumeRange;
        }
        else
        {
            audioSource.volume = 0;
        }
    }
}
