/*
 * Tracks damage to the ice as the car strikes obstacles. Each hit plays this object's sound and
 * advances the outline through damagePhases, and the hit after the last phase breaks the ice
 * apart. Breaking swaps the intact ice, obstacles, car and tracks for the iceIslands pieces. It
 * starts every piece drifting with the shared speed settings and then ends the game.
 */
using UnityEngine;

public class BrokenIslandHandler : MonoBehaviour
{
    public Sprite[] damagePhases;
    public SpriteRenderer outlineRenderer;
    public GameObject iceIslands;
    public GameObject backgroundIce;
    public GameObject obstacles;
    public GameObject leftOverWheelTracks;

    int damageIndex;

    CarMovement car;
    GameController gameController;

    public float startSpeed;
    public float endSpeed;
    public float time;
    public float deceleration;

    private void Awake()
    {
        car = FindObjectOfType<CarMovement>();
        gameController = FindObjectOfType<GameController>();
    }

    private void Start()
    {
        // The event passes the struck obstacle, which IceDamaged does not use.
        car.onObstacleDestroy += IceDamaged;
    }

    public void IceDamaged(GameObject obstacle)
    {
        GetComponent<AudioSource>().Play();

        // With three phases, hits one to three show phases 0 to 2 and the fourth hit breaks the
        // ice; an empty array breaks it on the first hit.
        if(damageIndex < damagePhases.Length)
        {
            outlineRenderer.sprite = damagePhases[damageIndex];
            damageIndex++;
        }
        else
        {
            iceIslands.SetActive(true);
            backgroundIce.SetActive(false);
            obstacles.SetActive(false);
            outlineRenderer.gameObject.SetActive(false);
            car.gameObject.SetActive(false);
            leftOverWheelTracks.gameObject.SetActive(false);

            // Each direct child of iceIslands needs a BrokenIslandPiece, or GetComponent returns
            // null and the call throws.
            foreach(Transform tr in iceIslands.transform)
            {
                tr.GetComponent<BrokenIslandPiece>().Initiate(startSpeed, endSpeed, time, deceleration);
            }

            gameController.EndGame();
        }
    }
}
