using UnityEngine;
using System.Collections;

public class TrafficConeDonut : MonoBehaviour 
{
	//Initialize the delegate
	public event System.Action OnTaskDone;

	public float taskRadius;
	public float disToTaskpoint;
	public float angleToCar;
	
	Transform car;
	bool taskDone;

	//We use 5 task points to make sure things can be done properly.
	public bool[] taskPoints = new bool[5];

	public int inversed = 1;

	void Start()
	{
		car = GameObject.FindGameObjectWithTag("Player").transform;
		Animation anim = GetComponent<Animation>();
		anim.PlayQueued("DonutArrow");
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
				child.localScale = new Vector3(child.localScale.x * inversed, child.localScale.y);
			}
		}
	}

	void Update () 
	{
		//Set the angle to the colliding position when the car is close.
		if((car.position - transform.position).sqrMagnitude < Mathf.Pow(taskRadius, 2) && taskPoints[0] == false)
		{
			taskPoints[0] = true;

			Vector3 center = car.position - transform.position;

			if (center != Vector3.zero)
			// Calculate the cone heading
			{
				// negative value atan
				angleToCar = -Mathf.Atan2(center.y, center.x) * Mathf.Rad2Deg +90;
			}

		}
		//Reset the task points when the car has passed the radius
		if((car.position - transform.position).sqrMagnitude > Mathf.Pow(taskRadius, 2))
		{
			ClearTaskPoints();
		}

		//Check if we already started
		if(taskPoints[0])
		{
			//Check distance to every task point
			if((car.position - AngleToVector(270f, true)).sqrMagnitude < Mathf.Pow(disToTaskpoint, 2))
			{
				// Completion needs all four points and a return to point 1, and never counts after
				// the figure was hit.
				if(taskPoints[1] && taskPoints[2] && taskPoints[3] && taskPoints[4] && taskDone != true && GetComponent<ObstaclePole>().isHit != true)
				{
					//Finish the task
					taskDone = true;
					gameObject.tag = "Untagged";
					if (OnTaskDone != null)
						OnTaskDone();
					GetComponent<ObstaclePole>().FinishedTask();
				}
				// Reaching point 1 after point 3 but before point 4 means the wrong direction, so
				// progress is reset.
				if(taskPoints[3] == true && taskPoints[4] != true)
				{
					//Reset all task points, they passed this one at the wrong time
					ClearTaskPoints();
				}
				else
				{
					//Yeah, a point is completed!
					taskPoints[1] = true;
				}

			}
			if((car.position - AngleToVector(90f, true)).sqrMagnitude < Mathf.Pow(disToTaskpoint, 2))
			{
				//Yeah, a point is completed!
				taskPoints[3] = true;
			}

			if((car.position - AngleToVector(180f, false)).sqrMagnitude < Mathf.Pow(disToTaskpoint, 2))
			{
				if(taskPoints[1] == true)
				{
					//Yeah, a point is completed!
					taskPoints[2] = true;
				}
			}
			if((car.position - AngleToVector(0, false)).sqrMagnitude < Mathf.Pow(disToTaskpoint, 2))
			{
				if(taskPoints[3] == true)
				{
					//Yeah, a point is completed!
					taskPoints[4] = true;
				}
			}

			
		}
	}

	void ClearTaskPoints()
	{
		for(int i = 0; i < taskPoints.Length; i++)
		{
			taskPoints[i] = false;
		}
	}

	Vector3 AngleToVector(float angle, bool inverse)
	{
		angle += angleToCar;
		// With sin for x and cos for y, 0 degrees points along +y.
		angle *= Mathf.Deg2Rad;
		Vector3 coordinates = new Vector3(Mathf.Sin(angle), Mathf.Cos(angle), 0);
		if(inverse)
		{
			// Only points 90 and 270 flip with the mirror, which swaps the circling direction.
			coordinates *= inversed;
		}
		// Points sit on a circle of half taskRadius, for example 1.5 units for taskRadius 3.
		return transform.position + (coordinates * (taskRadius / 2));
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.blue;
		Gizmos.DrawSphere(AngleToVector(0, false), 0.3f);

		Gizmos.color = Color.green;
		Gizmos.DrawSphere(AngleToVector(270, true), 0.3f);

		Gizmos.color = Color.red;
		Gizmos.DrawSphere(AngleToVector(180, false), 0.3f);

		Gizmos.color = Color.yellow;
		Gizmos.DrawSphere(AngleToVector(90, true), 0.3f);

	}
}
