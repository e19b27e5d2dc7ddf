using UnityEngine;

public class TrafficConeGate : MonoBehaviour 
{
	//Initialize the delegate
	public event System.Action OnTaskDone;

	public float travelDis;
	public float disToTaskpoint;
	
	bool taskStarted;
	Transform car;
	bool taskDone;

	void Start()
	{
		car = GameObject.FindGameObjectWithTag("Player").transform;

		//Set the flags to the correct angle
		foreach(Transform child in transform)
		{
			if(child.name == "FlagPole" || child.name == "FlagPole (1)")
			{
				child.eulerAngles = Vector3.zero;
			}
		}

		Animation anim = GetComponent<Animation>();
		anim.PlayQueued("GateArrow");

	}

	void Update () 
	{
		//Check if we are close
		if((car.position - (transform.position - transform.up * (travelDis / 2))).sqrMagnitude < Mathf.Pow(disToTaskpoint, 2))
		{
			//Start the task
			taskStarted = true;
		}
		// Leaving beyond travelDis / 1.5 from the centre cancels the attempt.
		if((car.position - (transform.position)).sqrMagnitude > Mathf.Pow(travelDis / 1.5f, 2))
		{
			//Stop the task
			taskStarted = false;
		}
		//Check if we already started
		if(taskStarted)
		{
			//Check if we already finished the task
			if((car.position - (transform.position + transform.up * (travelDis / 2))).sqrMagnitude < Mathf.Pow(disToTaskpoint, 2) && taskDone != true && GetComponent<ObstaclePole>().isHit != true)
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
