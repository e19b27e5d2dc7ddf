/*
 * Fills the play area with traffic-cone obstacles and holes in the ice, keeping each new one away
 * from the others, the car and the centre. Start sizes the spawn box from the Boundary, listens
 * for the car's obstacle-destroy event and places the first set. Each finished cone task or
 * destroyed obstacle calls SpawnObstacles again to top the count back up to maxNumberOfObstacles.
 * The holes are replaced whenever the score reaches a nonzero multiple of ten, and jump fish
 * randomly appear on holes far from the car.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ObstacleSpawner : MonoBehaviour {

	public GameObject trafficConeDonut;
	public GameObject trafficConeHalfCircle;
	public GameObject trafficConeGate;
	public GameObject HoleInIce;
	public GameObject shatteredIce;
	public GameObject jumpFish;

	public int chanceForJumpFish;
	public Vector2 boxSize;

	public float distanceToBorder;

	public float obstacleDistance;
	public int maxNumberOfObstacles;
	public int maxNumberOfExtraObstacles;

	GameController gameController;
	Transform car;
	bool extraObstacleProgress;

	void Awake()
	{
		car = GameObject.FindGameObjectWithTag("Player").transform;
		gameController = FindObjectOfType<GameController>();
	}
	void Start () 
	{
		// Positions are drawn from -boxSize/2 to +boxSize/2, so distanceToBorder is split across
		// both sides; width 5 with distanceToBorder 2 gives boxSize.x 8 and x from -4 to 4.
		boxSize = new Vector2((GetComponent<Boundary>().width * 2) - distanceToBorder,(GetComponent<Boundary>().height * 2) - distanceToBorder);
		car.GetComponent<CarMovement>().onObstacleDestroy += OnObstacleDestroy;
		// The first batch of holes appears only after the coroutine's two-second wait.
		StartCoroutine("SpawnExtraObstacles");
		SpawnObstacles();	
	}

	void Update () 
	{

		// extraObstacleProgress latches so the holes are replaced once per multiple of ten; score
		// 10 starts the coroutine, later frames at 10 do nothing, and a score of 11 clears the
		// latch so that 20 triggers again.
		if(gameController.currentScore % 10 == 0 && gameController.currentScore != 0 && extraObstacleProgress != true)
		{
			extraObstacleProgress = true;
			StartCoroutine("SpawnExtraObstacles");

		}
		if(gameController.currentScore % 10 != 0)
		{
			extraObstacleProgress = false;

		}
		SpawnJumpFish();
	}

	public void SpawnJumpFish()
	{
		// The int Range excludes its upper bound, so a fish is tried with a chance of one in
		// chanceForJumpFish each frame, and only after the first five seconds.
		int chanceForFish = Random.Range(0, chanceForJumpFish);
		if(chanceForFish == 0 && Time.time > 5)
		{
			Debug.Log ("Jump Fish Spawned");
			GameObject[] extraObstacles = GameObject.FindGameObjectsWithTag("ExtraObstacle");
			int randomIndex = Random.Range(0, extraObstacles.Length);

			float randomAngle = Random.Range(0f, 360f);
			// With no holes, Length and randomIndex are both 0, so this skips the spawn.
			if(extraObstacles.Length > randomIndex)
			{
				float distanceToPlayer = (extraObstacles[randomIndex].transform.position - car.position).sqrMagnitude;
				// Comparing squared distances avoids a square root; a fish spawns only on a hole
				// farther than obstacleDistance from the car.
				if(distanceToPlayer > Mathf.Pow(obstacleDistance, 2))
				{
                    GameObject newJumpFish = Instantiate(jumpFish, extraObstacles[randomIndex].transform.position, Quaternion.Euler(0, 0, randomAngle), transform);
                    Destroy(newJumpFish, 7.5f);
				}
			}
		}
		
	}

	public void OnObstacleDestroy(GameObject obstacle)
	{
		// The collider's parent is the pole root; untagging it before SpawnObstacles lets the
		// count ignore it, so its replacement is placed at once even though the root lives another
		// 0.25 seconds.
		obstacle.transform.parent.gameObject.tag = "Untagged";
		SpawnObstacles();
		Vector3 spawnPosition = obstacle.transform.position + Vector3.forward;
		// The fixed clamp keeps the shattered ice inside set bounds even when the obstacle sits
		// near an edge.
		spawnPosition = new Vector3(Mathf.Clamp(spawnPosition.x, -4f, 3.76f), Mathf.Clamp(spawnPosition.y, -8.11f, 9.36f), 0);
		obstacle.transform.parent.GetComponent<ObstaclePole>().DestroyObstacle();
		GameObject icePiece = Instantiate(shatteredIce, spawnPosition, Quaternion.identity);
		icePiece.transform.parent = transform;
	}

	IEnumerator SpawnExtraObstacles()
	{
		GameObject[] extraObstacles = GameObject.FindGameObjectsWithTag("ExtraObstacle");
		if(extraObstacles.Length > 0)
		{
			foreach (GameObject obstacle in extraObstacles)
			{

				// Old holes are untagged at once so the spacing checks and the jump-fish lookup
				// ignore them while they shrink.
				obstacle.tag = "Untagged";
				Animation anim = obstacle.GetComponent<Animation>();
				anim["HoleInIceInit"].speed = -1;
				anim["HoleInIceInit"].time = anim["HoleInIceInit"].length;
				anim.Play("HoleInIceInit");
				// The two-second Destroy matches the wait below, so new holes appear as the old
				// ones vanish.
				Destroy(obstacle, 2);
			}
		}
		yield return new WaitForSeconds(2f);
		for(int i = 0; i < maxNumberOfExtraObstacles; i++)
		{
			SpawnHoleInIce();
		}
	}

	public void SpawnObstacles()
	{
		// Cones untag themselves before raising OnTaskDone, so finished cones are not counted
		// here.
		int activeObstacles = GameObject.FindGameObjectsWithTag("Obstacle").Length;
		Debug.Log ("Spawn Obstacles, current amount = " + activeObstacles);
		// This places only the missing count; 2 active with a maximum of 5 gives 3 tries, and a
		// try with no free spot adds nothing.
		for(int i = activeObstacles; i < maxNumberOfObstacles; i++)
		{
			int randomIndex = Random.Range(0, 3);
			if(randomIndex == 0)
			{
				SpawnDonut();
			}
			else if(randomIndex == 1)
			{
			   SpawnHalfCircle();
			}
			else if(randomIndex == 2)
			{
			   SpawnGate();
			}
		}
	}

	void SpawnDonut()
	{
		Vector2 position = GetObstaclePosition();
		// (1000, 1000) means no free spot was found, and the cone is skipped.
		if(position != new Vector2(1000, 1000))
		{
            // random position
            Vector3 spawnPosition = new Vector3(position.x, position.y, -1);

            // spawn
            GameObject obstaclePole = Instantiate(trafficConeDonut, spawnPosition, Quaternion.Euler(new Vector3(0, 0, Random.Range(0, 360))));
            obstaclePole.transform.parent = transform;
            // Half of the time the cone is mirrored on x, and Inverse(-1) tells its task logic to
            // mirror its checkpoints to match.
            int inversed = Random.Range(0, 2);
            int inverse = 1;
            if (inversed == 1)
            {
                inverse = -1;
                obstaclePole.transform.localScale = new Vector3(-obstaclePole.transform.localScale.x, obstaclePole.transform.localScale.y, obstaclePole.transform.localScale.z);
            }
            obstaclePole.GetComponent<TrafficConeDonut>().Inverse(inverse);
            // Finishing this cone refills the obstacle set and raises the score.
            obstaclePole.GetComponent<TrafficConeDonut>().OnTaskDone += SpawnObstacles;

            // add to score when people completed a cone donut
            obstaclePole.GetComponent<TrafficConeDonut>().OnTaskDone += gameController.AddScore;
		}
	}

	void SpawnHalfCircle()
	{
		Vector2 position = GetObstaclePosition();
		if(position != new Vector2(1000, 1000))
		{
            // random position
            Vector3 spawnPosition = new Vector3(position.x, position.y, -1);

            // spawn
            GameObject obstaclePole = Instantiate(trafficConeHalfCircle, spawnPosition, Quaternion.identity);
            obstaclePole.transform.parent = transform;
            // This points from the obstacle to the world origin and is zero only for a cone placed
            // exactly there.
            Vector3 center = Vector3.zero - obstaclePole.transform.position;

            if (center != Vector3.zero)
                // Calculate the cone heading
            {
                // Subtracting 80 to 100 degrees turns the half circle roughly side-on to the centre.
                float euler = Mathf.Atan2(center.y, center.x) * Mathf.Rad2Deg - Random.Range(80, 100);

                // Apply the turn
                obstaclePole.transform.eulerAngles = new Vector3(0, 0, euler);
            }
            int inversed = Random.Range(0, 2);
            int inverse = 1;
            if (inversed == 1)
            {
                inverse = -1;
                obstaclePole.transform.localScale = new Vector3(-obstaclePole.transform.localScale.x, obstaclePole.transform.localScale.y, obstaclePole.transform.localScale.z);
            }
            obstaclePole.GetComponent<TrafficConeHalfCircle>().Inverse(inverse);
            // As with the donut, a finished half circle both refills the obstacles and scores.
            obstaclePole.GetComponent<TrafficConeHalfCircle>().OnTaskDone += SpawnObstacles;

            // add to score when people completed a cone half circle
            obstaclePole.GetComponent<TrafficConeHalfCircle>().OnTaskDone += gameController.AddScore;
		}
	}

	void SpawnGate()
	{
		Vector2 position = GetObstaclePosition();
		if(position != new Vector2(1000, 1000))
		{
            // random position
            Vector3 spawnPosition = new Vector3(position.x, position.y, -1);

            // spawn
            GameObject obstaclePole = Instantiate(trafficConeGate, spawnPosition, Quaternion.Euler(new Vector3(0, 0, Random.Range(0, 360))));
            obstaclePole.transform.parent = transform;
            // Gates are never mirrored, so they need no Inverse call.
            obstaclePole.GetComponent<TrafficConeGate>().OnTaskDone += SpawnObstacles;

            // add to score when people completed a cone gate
            obstaclePole.GetComponent<TrafficConeGate>().OnTaskDone += gameController.AddScore;
		}	
	}

	void SpawnHoleInIce()
	{
		Vector2 position = GetObstaclePosition();
		if(position != new Vector2(1000, 1000))
		{
            // random position
            Vector3 spawnPosition = new Vector3(position.x, position.y, 0);

            // spawn
            GameObject hole = Instantiate(HoleInIce, spawnPosition, Quaternion.identity);
            hole.transform.parent = transform;
		}	
	}

	/// <summary>
	/// This returns true if any object with the tag lies closer than obstacleDistance, and false
	/// when none exist.
	/// </summary>
	bool GetCloseObstacles(Vector2 newPos, string tag)
	{
		GameObject[] obstacles = GameObject.FindGameObjectsWithTag(tag);
		
		bool isClose = false;
		//Loop through all obstacles
		foreach(GameObject obstacle in obstacles)
		{
			//Make a Vector2 from the Obstacle it's position
			Vector2 oldPos = new Vector2(obstacle.transform.position.x, obstacle.transform.position.y);
			
			//Calculate the difference in distance between the new and old position
			float distance = (newPos - oldPos).sqrMagnitude;
			
			//If the distance is less then the distance we want, we set the bool to true.
			if(distance < Mathf.Pow(obstacleDistance, 2))
			{
				isClose = true;
			}
		}
		return isClose;
	}
	
	//Method that gives us a new position for the object
	Vector2 GetObstaclePosition()
	{
		//Empty stale vector2
		Vector2 position = Vector2.zero;
		
		//A safety check so we don't get stuck in the while and cause a crash
		int safety = 0;
		
		//Keep doing stuff until we stop looking
		while(safety < 100)
		{
			//Get a new position
            position = new Vector2(Random.Range(boxSize.x /-2, boxSize.x /2), Random.Range(boxSize.y /-2, boxSize.y /2));

            // check distance to player
            bool tooCloseToPlayer = false;
            // For example, with obstacleDistance 4, a spot within 4 units of the car is rejected.
            if( ((position - new Vector2(car.position.x, car.position.y)).sqrMagnitude) < Mathf.Pow(obstacleDistance, 2) )
            {
                tooCloseToPlayer = true;
            }
            // The same value keeps spots out of a circle of radius 2 around the origin.
            if (position.sqrMagnitude < Mathf.Pow((obstacleDistance / 2), 2))
            {
                tooCloseToPlayer = true;
            }

			//If it's not too close, it's a good spot
			if(!tooCloseToPlayer && !GetCloseObstacles(position, "Obstacle") && !GetCloseObstacles(position, "ExtraObstacle"))
			{
				// Leaving here keeps safety below 100, which marks the position as usable.
				break;
			}

			//Safety check up one
			safety ++;
		}
		
		// safety reaches 100 only when none of the 100 tries found a free spot.
		if(safety < 100)
		{
			return position;
		}
		else
		{
			// Every spawn method compares against this sentinel.
			return new Vector2(1000, 1000);
		}
	}
}
