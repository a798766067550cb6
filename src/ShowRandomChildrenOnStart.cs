/*
 * Hides every direct child on Start, then enables numToShow of them picked at random, capped at
 * the child count.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShowRandomChildrenOnStart : MonoBehaviour
{
	public int numToShow = 1;

	private void Start()
	{
		List<GameObject> children = new List<GameObject>();
		for (int i = 0; i < transform.childCount; i++)
		{
			GameObject child = transform.GetChild(i).gameObject;
			children.Add(child);
			child.SetActive(false);
		}

		int numToEnable = Mathf.Min(numToShow, children.Count);

		for (int i = 0; i < numToEnable; i++)
		{
			// Picking from the shrinking list avoids repeats: with 5 children and numToShow 2, two
			// distinct children show; zero or negative shows none.
			GameObject child = children[Random.Range(0, children.Count)];
			children.Remove(child);
			child.SetActive(true);
		}
	}
}
