/*
 * Moves one ice piece outward from the world origin once Initiate runs: it keeps startSpeed for
 * time seconds, then decays toward endSpeed.
 */
using UnityEngine;

public class BrokenIslandPiece : MonoBehaviour
{
    Vector3 direction = Vector3.zero;
    
    float endSpeedG;
    float timeG;
    float decelerationG;

    float realSpeed;

    float timer;

    public void Initiate(float startSpeed, float endSpeed, float time, float deceleration)
    {
        // The direction is not normalized, so pieces farther from the origin move faster; a piece
        // at the origin never moves.
        direction = transform.position - Vector3.zero;

        realSpeed = startSpeed;

        endSpeedG = endSpeed;
        timeG = time;
        decelerationG = deceleration;
        timer = 0;
    }

    private void Update()
    {
        transform.position += direction * realSpeed * Time.deltaTime;

        if(timer > timeG && realSpeed > endSpeedG)
        {
            // Each second removes about realSpeed/deceleration; e.g. speed 10 with deceleration 2
            // first loses about 5 per second.
            realSpeed -= (realSpeed / decelerationG) * Time.deltaTime;
        }

        if(realSpeed < endSpeedG)
        {
            realSpeed = endSpeedG;
        }

        timer += Time.deltaTime;
    }
}
