using UnityEngine;
using System.Collections;

public class TrafficConeHalfCircle : MonoBehaviour 
{
	//Initialize the delegate
	public event System.Action OnTaskDone;

	public float taskRadius;
	public float disToTaskpoint;
	public bool taskStarted;
	public bool secondPoint;
	
	Transform car;
	bool taskDone;

	public int inversed = 1;

	void Start()
	{
		car = GameObject.FindGameObjectWithTag("Player").transform;
		Animation anim = GetComponent<Animation>();
		anim.PlayQueued("HalfCircleArrow");
	}

	public void Inverse(int inverse)
	{
		inversed = inverse;
		StartCoroutine("InverseCorrection");
	}

	IEnumerator InverseCorrection()
	{
		yield return new WaitForSeconds(1f);
		foreach(Transform child in transform)
		{
			if(child.gameObject.name == "FlagPole")
			{
				child.eulerAngles = Vector3.zero;
				child.localScale = new Vector3(child.localScale.x * inversed, child.localScale.y, child.localScale.z);
			}
		}
	}

	void Update () 
	{
		//Check if we are close
		if((car.position - (transform.position - (transform.right * (taskRadius/2) * inversed * 1.5f))).sqrMagnitude < Mathf.Pow(disToTaskpoint * 1.5f, 2))
		{
			//Start the task
			taskStarted = true;
		}
		// Leaving taskRadius resets both stages, so the arc must be driven in one pass.
		if((car.position - (transform.position)).sqrMagnitude > Mathf.Pow(taskRadius, 2))
		{
			//Stop the task
			taskStarted = false;
			secondPoint = false;
		}
		//Check if we already started
		if(taskStarted)
		{
			//If we are close to the second point
			if((car.position - (transform.position - (transform.up * (taskRadius/2)))).sqrMagnitude < Mathf.Pow(disToTaskpoint, 2))
			{
				secondPoint = true;
			}
			//Check if we were close to the second point already
			if(secondPoint)
			{
				//Check if we already finished the task
				if((car.position - (transform.position + (transform.right * (taskRadius/2) * inversed))).sqrMagnitude < Mathf.Pow(disToTaskpoint, 2) && taskDone != true && GetComponent<ObstaclePole>().isHit != true)
				{
					//Finish the task
					taskDone = true;
					gameObject.tag = "Untagged";
					if (OnTaskDone != null)
						OnTaskDone();
					GetComponent<ObstaclePole>().FinishedTask();
				}
			}
		}
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.blue;
		Gizmos.DrawSphere(transform.position - (transform.right * (taskRadius/2) * inversed * 1.5f), 0.3f);
		
		Gizmos.color = Color.green;
		Gizmos.DrawSphere(transform.position - (transform.up * (taskRadius/2)), 0.3f);
		
		Gizmos.color = Color.red;
		Gizmos.DrawSphere(transform.position + (transform.right * (taskRadius/2) * inversed), 0.3f);
	}
}
