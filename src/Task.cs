/*
 * Serializable record of a trigger, its goal objects and a checkout flag.
 */
using System;
using UnityEngine;

[Serializable]
public class Task
{
	public GameObject triger;
	public GameObject[] goalObjects;
	public bool checkout;
}
