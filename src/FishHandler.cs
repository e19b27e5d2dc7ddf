/*
 * Fills the scene with fish at start. numberSmallFish small fish appear at once at random points
 * inside ±borderSize and are added to allSmallFish. A coroutine spawns numberOfWhales whales one
 * at a time on a 30-unit circle around the origin, with 20 to 39 seconds between them. Every
 * spawned object becomes a child of this object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FishHandler : MonoBehaviour
{
    public Vector2 borderSize;

    public GameObject smallFish;
    public GameObject whale;

    public int numberSmallFish;
    public int numberOfWhales;

    public List<SmallFish> allSmallFish;

    private void Start()
    {
        SpawnSmallFish();

        StartCoroutine(SpawnWhales());
    }

    IEnumerator SpawnWhales()
    {
        int i = 0;

        while(i < numberOfWhales)
        {
            // Integer Random.Range excludes its maximum, so this is a whole degree from 0 to 359.
            // With sin for x and cos for y it counts clockwise from +y; e.g. 90 gives (30, 0).
            float randomAngle = Random.Range(0, 360) * Mathf.Deg2Rad;

            Vector3 newPos = new Vector3(Mathf.Sin(randomAngle), Mathf.Cos(randomAngle), 0) * 30;

            // Atan2 gives the position's angle from +x, and adding 60 to 119 turns the whale away
            // from the outward radial direction.
            float lookAngle = (Mathf.Atan2(newPos.y, newPos.x) * Mathf.Rad2Deg) + Random.Range(60, 120);

            Instantiate(whale, newPos, Quaternion.Euler(0, 0, lookAngle), this.transform);

            yield return new WaitForSeconds(Random.Range(20, 40));

            i++;
        }
    }

    void SpawnSmallFish()
    {
        for(int i = 0; i < numberSmallFish; i++)
        {
            Vector3 spawnPos = new Vector3(Random.Range(-borderSize.x, borderSize.x), Random.Range(-borderSize.y, borderSize.y), 0);

            GameObject newFish = Instantiate(smallFish, spawnPos, Quaternion.identity, this.transform);

            newFish.name = "SmallFish " + i;

            // allSmallFish must be a non-null list, because each new fish is appended to it.
            allSmallFish.Add(newFish.GetComponent<SmallFish>());
        }
    }
}
