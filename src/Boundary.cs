/*
 * Resizes the main orthographic camera to fit the screen's aspect ratio once a game starts, then
 * records the half-extents of the play area. Awake sets the reference 6.75 by 12 frame and finds
 * the GameController. Start subscribes to its start event, which runs a coroutine that waits half
 * a second and steps the camera to its new size. The coroutine then stores trueHeight and
 * trueWidth and, outside the tutorial, slides beginnersIsland away. Those two stored extents size
 * the edge-collider border and the gizmo outline.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Boundary : MonoBehaviour
{
    public float width;
    public float height;
    public float screenSize;
    public float cameraAcc;

    public Transform beginnersIsland;

    float trueHeight;
    float trueWidth;

    GameController gameController;

    private void Awake()
    {
        height = 12;
        // 0.5625 is 9/16, so a height of 12 gives a width of 6.75, a 9:16 portrait frame.
        width = height * 0.5625f;

        gameController = FindObjectOfType<GameController>();
    }

    private void Start()
    {
        // The handler runs when GameController.StartGame raises OnGameStart; gameController must
        // already have been found in Awake.
        gameController.OnGameStart += OnGameStart;
    }

    public void OnGameStart()
    {
        StartCoroutine(StartGame());
    }

    private IEnumerator StartGame()
    {
        yield return new WaitForSeconds(0.5f);

        float screenratio = (float)Screen.width / (float)Screen.height;
        float newCameraSize = 0;

        // Screens narrower than 9:16 get a size that grows with height/width; e.g. 1080x2340 gives
        // 6.75*2340/1080+3.5 = 14.625+3.5 = 18.125. Wider screens use screenSize. The
        // multiplication happens first in float, so no integer division occurs.
        if (screenratio < 0.5625f)
        {
            newCameraSize = 6.75f * Screen.height / Screen.width + 3.5f;
        }
        else
        {
            newCameraSize = screenSize;
        }


        // The gap is split into cameraAcc equal steps, one every 0.01 s; e.g. size 10 to 18.125
        // with cameraAcc 50 subtracts -0.1625 each step. A cameraAcc of zero skips the loop and
        // leaves the camera unchanged.
        float sizeDifference = Camera.main.orthographicSize - newCameraSize;
        int i = 0;

        while (i < cameraAcc)
        {
            Camera.main.orthographicSize -= sizeDifference / cameraAcc;

            yield return new WaitForSeconds(.01f);
            i++;
        }

        // orthographicSize is half the visible height, so trueHeight and trueWidth are
        // half-extents measured from the origin, with the width scaled by the screen's
        // width/height ratio.
        trueHeight = newCameraSize;
        trueWidth = trueHeight * Screen.width / Screen.height;

        // In the tutorial beginnersIsland stays in place.
        if (!gameController.isTutorial)
        {
            StartCoroutine(MoveBeginnersIsland());
        }
    }

    private IEnumerator MoveBeginnersIsland()
    {
        int i = 0;

        // 200 steps of 0.01 units lower the island 2 world units over at least 2 seconds before it
        // is destroyed.
        while (i < 200)
        {
            beginnersIsland.position += Vector3.down * 0.01f;

            yield return new WaitForSeconds(0.01f);
            i++;
        }

        Destroy(beginnersIsland.gameObject);
    }

    /// <summary>
    /// Adds four edge colliders to this object that frame the rectangle ±trueWidth by ±trueHeight.
    /// Opposite sides share one point pair and differ only in offset. Each call adds four more
    /// colliders, and while both extents are zero the edges collapse to points.
    /// </summary>
    void MakeBorder()
    {
        EdgeCollider2D leftBorder = gameObject.AddComponent<EdgeCollider2D>();
        leftBorder.offset = new Vector2(-trueWidth, 0);
        Vector2[] leftPoints = { new Vector2(0, -trueHeight), new Vector2(0, trueHeight) };
        leftBorder.points = leftPoints;

        EdgeCollider2D topBorder = gameObject.AddComponent<EdgeCollider2D>();
        topBorder.offset = new Vector2(0, trueHeight);
        Vector2[] topPoints = { new Vector2(-trueWidth, 0), new Vector2(trueWidth, 0) };
        topBorder.points = topPoints;

        EdgeCollider2D rightBorder = gameObject.AddComponent<EdgeCollider2D>();
        rightBorder.offset = new Vector2(trueWidth, 0);
        rightBorder.points = leftPoints;

        EdgeCollider2D bottomBorder = gameObject.AddComponent<EdgeCollider2D>();
        bottomBorder.offset = new Vector2(0, -trueHeight);
        bottomBorder.points = topPoints;
    }

    /// <summary>
    /// Draws the ±trueWidth by ±trueHeight rectangle in red as four lines joining the corners in
    /// turn; it is a single point until StartGame has set the extents.
    /// </summary>
    void OnDrawGizmos()
    {
        Vector3 topLeft = new Vector3(-trueWidth, -trueHeight);
        Vector3 bottomLeft = new Vector3(-trueWidth, trueHeight);
        Vector3 topRight = new Vector3(trueWidth, -trueHeight);
        Vector3 bottomRight = new Vector3(trueWidth, trueHeight);

        Gizmos.color = Color.red;
        Gizmos.DrawLine(topLeft, bottomLeft);
        Gizmos.DrawLine(bottomLeft, bottomRight);
        Gizmos.DrawLine(bottomRight, topRight);
        Gizmos.DrawLine(topRight, topLeft);
    }
}
