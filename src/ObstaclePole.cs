/*
 * Tears down an obstacle made of flag poles and other child objects, either when its task is
 * finished or when it is hit. Both paths hide every child not named as a flag pole and destroy the
 * object after a short delay.
 */
using UnityEngine;

public class ObstaclePole : MonoBehaviour {

	bool taskDone;
	public bool isHit;

	void Start () 
	{
	}

	void Update () 
	{
	}
	
	public void FinishedTask()
	{
		// taskDone makes a repeat call do nothing, so the reverse animation and the delayed
		// Destroy are scheduled only once.
		if(!taskDone)
		{
			taskDone = true;
			foreach( Transform child in transform) 
			{	
				if(child.name != "FlagPole" && child.name != "FlagPole (1)")
				{
					child.gameObject.SetActive(false);
				}
			}
			Animation anim = GetComponent<Animation>();
			// A negative speed that starts at the clip's full length plays the intro animation
			// backwards, so the poles retract during the one second before Destroy.
			anim["FlagPoleInit"].speed = -1;
			anim["FlagPoleInit"].time = anim["FlagPoleInit"].length;
			anim.Play("FlagPoleInit");
			Destroy(gameObject, 1);
		}
	}

	public void DestroyObstacle()
	{
		isHit = true;
		GetComponent<Animation>().Stop();
		foreach( Transform child in transform) 
		{	
			if(child.name  == "FlagPole" || child.name == "FlagPole (1)")
			{
				child.GetComponent<CircleCollider2D>().enabled = false;
				Animation anim = child.GetComponent<Animation>();
				anim.PlayQueued("FlagPoleBreaking");
			}
		}
		foreach( Transform child in transform) 
		{	
			if(child.name != "FlagPole" && child.name != "FlagPole (1)")
			{
				child.gameObject.SetActive(false);
			}
		}
		Destroy(gameObject, 0.25f);
	}
}
