/*
 * Serializable holder for four edge objects that the inspector edits inline.
 */
using UnityEngine;

[System.Serializable]
public class CameraBounds 
{
    public GameObject Left;
    public GameObject Right;
    public GameObject Top;
    public GameObject Bottom;
}
