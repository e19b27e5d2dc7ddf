using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SmallFish : MonoBehaviour {

	public bool isLeader;
	public List<SmallFish> listOfFollowers = new List<SmallFish>();

	SmallFish myLeader;

	Vector2 borderSize;
	FishHandler fishHandler;
	Animation swimAnim;

	public Vector2 speedRange;
	public float speed;
	public Vector3 moveCoord;
	public int chanceToGetNewLeader;
	public int chanceToAcceptLeadership;
	public Vector2 sizeRange;
	public Color[] possibleColors;
	public int maxNumberOfFollowers;

	void Awake()
	{
		fishHandler = FindObjectOfType<FishHandler>();
		swimAnim = transform.Find("SmallFishSprite").GetComponent<Animation>();

	}
	void Start () 
	{
	    GetInfo();
	}

	void GetInfo()
	{
		borderSize = fishHandler.borderSize;
		Transform sprite = transform.Find("SmallFishSprite");


		sprite.localScale = new Vector3(Random.Range(sizeRange.x, sizeRange.y), Random.Range(sizeRange.x, sizeRange.y), 0);
		int randomColorIndex = Random.Range(0, possibleColors.Length);
		// This writes into the shared possibleColors array, so alpha changes on the array for
		// later reads.
		possibleColors[randomColorIndex].a = Random.Range(0.2f, 1f);
		sprite.GetComponent<SpriteRenderer>().color = possibleColors[randomColorIndex];
		sprite.Find("Tail").GetComponent<SpriteRenderer>().color = possibleColors[randomColorIndex];

		moveCoord = GetCoordinate();
	}
	void MoveToCoordinate()
	{
		//Check if it's not a follower
		if(myLeader != null)
		{
			//Set move coordinate on the leader it's position
			moveCoord = myLeader.transform.position;
		}
		//Check if we're not close already
		if((transform.position - moveCoord).sqrMagnitude < 1)
		{
			//Find a new coordinate
			moveCoord = GetCoordinate();
		}
		else
		{
			//Else we move in the direction of the moveCoord
			transform.position += transform.up * speed * Time.deltaTime;
			Vector3 center = moveCoord - transform.position;

			// Calculate the cone heading
			float euler = Mathf.Atan2(center.y, center.x) * Mathf.Rad2Deg - 90;

			// Apply the turn
			transform.eulerAngles = new Vector3(0, 0, Mathf.LerpAngle(transform.eulerAngles.z, euler, Time.deltaTime));
		}
	}
	Vector3 GetCoordinate()
	{
		//If we don't have a leader
		if(myLeader == null)
		{
			//Randomize speed
			if(isLeader == false)
			{
				StartCoroutine(ChangeSpeed(Random.Range(speedRange.x, speedRange.y)));
			}
			else
			{
				float newSpeed =  Random.Range(speedRange.x, speedRange.y);
				StartCoroutine(ChangeSpeed(newSpeed));
				foreach (SmallFish follower in listOfFollowers)
				{
					//Only change the followers which are close by
					if((follower.transform.position - transform.position).sqrMagnitude < 25)
					{
						StartCoroutine(follower.ChangeSpeed(newSpeed));
					}
				}
			}
			//Find a new move coordinate in boundaries
			return new Vector3(Random.Range(-borderSize.x, borderSize.x), Random.Range(-borderSize.y, borderSize.y), 0);

		}
		//Else return the leader it's coordinate
		StartCoroutine(ChangeSpeed(myLeader.speed));
		return myLeader.transform.position;
	}
	IEnumerator ChangeSpeed(float newSpeed)
	{
		// Only one speed ramp runs at a time; a request during a ramp is dropped, not queued.
		if(!speedChanging)
		{
			speedChanging = true;

			// Swim animation speed is kept at a third of movement speed, for example speed 3 plays
			// the clip at 1.
			float newAnimSpeed = newSpeed / 3;
			float difference = newSpeed - speed;
			float animDiff = newAnimSpeed - swimAnim["SmallFishSwim"].speed;
			//Slowly change it's speed
			for(int i = 0; i < 100; i++)
			{
				speed += difference/100;
				swimAnim["SmallFishSwim"].speed += (animDiff/100);
				yield return new WaitForSeconds(0.01f);
			}
			speedChanging = false;
		}
		else
		{
			yield return null;
		}
	}
	bool speedChanging;

	void Update () 
	{
		MoveToCoordinate();
		GetNewLeader();
		SplitGroup();
		Seperate();
	}

	void Seperate()
	{
		//We need to have a leader
		if(!isLeader && myLeader != null)
		{
			//And a small chance
			int randomIndex = Random.Range(0, chanceToGetNewLeader * 1000);
			if(randomIndex == 0)
			{
				//We remove us from our old leader
				myLeader.listOfFollowers.Remove(this);

				//If there are no followers left
				if(myLeader.listOfFollowers.Count == 0)
				{
					//the old leader isn't a leader anymore.
					myLeader.isLeader = false;
				}
				//Then we just find a new move coordinate.
				myLeader = null;
				moveCoord = GetCoordinate();
			}
		}
	}

	void SplitGroup()
	{
		if(isLeader)
		{
			//We don't want any small explotions
			if(listOfFollowers.Count > 5)
			{
				//Make sure we don't have to many followers
				int randomIndex = Random.Range(0, maxNumberOfFollowers - listOfFollowers.Count);

				//If we should, lets split the group
				if(randomIndex == 0)
				{
					//Find a random follower
					int randomFollowerIndex = Random.Range(0, listOfFollowers.Count);

					//If it exists
					if(listOfFollowers[randomFollowerIndex])
					{
						//Make it a leader

						//Store it as the new leader
						SmallFish newLeader = listOfFollowers[randomFollowerIndex];
						//Remove it as a follower
						listOfFollowers.Remove(newLeader);
						//Remove it as our leader
						newLeader.myLeader = null;
						//Set it as a leader
						newLeader.isLeader = true;

						//loop through people who want to leave to form a new group
						for(int i = listOfFollowers.Count/2 - 1; i >= 0; i--)
						{
							//Give them the new leader
							listOfFollowers[i].myLeader = newLeader;
							newLeader.listOfFollowers.Add(listOfFollowers[i]);
							//Remove it from our followers
							listOfFollowers.Remove(listOfFollowers[i]);
						}
						Debug.Log(gameObject.name + " groups splitted");
					}

				}
			}
		}
	}

	void GetNewLeader()
	{
		//If we follow someone, it's harder to change
		int divide = 2;
		//If we don't have a leader, it's easier to change
		if(myLeader == null)
		{
			divide = 1;
		}
		//If we're a leader, it's harder to change
		if(isLeader)
		{
			divide = 4;
		}

		//Add a random chance
		int randomIndex = Random.Range(0, chanceToGetNewLeader * divide);
		if(randomIndex == 0)
		{
			//Find a random leader
			int randomLeaderIndex = Random.Range(0, fishHandler.allSmallFish.Count);

			//Make sure we don't request a new leader from myself
			if(fishHandler.allSmallFish[randomLeaderIndex] != this)
			{
				//Request the new leader for our acceptance
				fishHandler.allSmallFish[randomLeaderIndex].RequestFollow(this, AnswerCallback);
			}
		}
	}

	public delegate void RequestCallBack(SmallFish smallFish, bool acceptance);

	public void RequestFollow(SmallFish requester, RequestCallBack requestCallBack)
	{
		//If we lead or follow someone, it's easier to accept requests
		int divide = 2;
		if(isLeader || myLeader != null)
		{
			divide = 1;
		}

		//We want more followers if their is a big explosion
		int divideByNumberOfFollowers = listOfFollowers.Count;

		//Add a random
		int randomNumber = Random.Range(0, chanceToAcceptLeadership * divide + divideByNumberOfFollowers);
		if(randomNumber == 0 && requester != this && requester != myLeader)
		{
			//If we're not a follower, we're a leader!
			if(myLeader == null)
			{
				isLeader = true;
				//Add the new fish to our group
				listOfFollowers.Add(requester);
				requestCallBack(this, true);
			}
			//We already follow someone else, warn him that there's new people
			else
			{
				// A follower that accepts forwards the requester to its own leader, so groups stay
				// one level deep.
				myLeader.listOfFollowers.Add(requester);
				requestCallBack(myLeader, true);
			}
		}
		else
		{
			requestCallBack(this, false);
		}
	}

	public void AnswerCallback(SmallFish newLeader, bool acceptance)
	{
		if(acceptance == true)
		{
			//Leave our old leader's list; if we asked it again, it has listed us twice
			if(myLeader != null)
			{
				myLeader.listOfFollowers.Remove(this);
			}
			//Ok, we have a new mother/father/paddy/leader... uhh, whatever...
			myLeader = newLeader;
			//But if we were a leader
			if(isLeader)
			{
				//All our staff has to follow the new leader
				foreach (SmallFish follower in listOfFollowers) 
				{
					// When a leader joins another group its followers move straight to the new
					// leader.
					follower.myLeader = newLeader;
					newLeader.listOfFollowers.Add(follower);
				}

				//Clear our list
				listOfFollowers = new List<SmallFish>();
				//and Start a new life ;)
				isLeader = false;
			}
			//Check if their far apart
			if((newLeader.transform.position - transform.position).sqrMagnitude > 1)
			{
				// A fish joining from further than one unit speeds up to catch its leader.
				StartCoroutine(ChangeSpeed(2f));
			}
		}
	}
}
