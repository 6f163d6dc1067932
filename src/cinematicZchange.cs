using UnityEngine;

/// <summary>
/// Marks a building piece that takes part in the cinematic depth change; CastlePartController
/// switches it off once the piece is placed.
/// </summary>
public class cinematicZchange : MonoBehaviour
{
}
