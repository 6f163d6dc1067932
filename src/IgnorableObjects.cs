/*
 * Two collider groups; IgnoresCollision pairs every collider in one with every collider in the
 * other.
 */
using System;
using UnityEngine;

[Serializable]
public class IgnorableObjects
{
	public Collider[] FirstObj;

	public Collider[] SecondObj;
}
