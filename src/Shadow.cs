/*
 * Keeps a shadow under its parent at the floor's height plus Offset, with zero rotation, every
 * frame and also in the editor. Its animation plays only with the expected shader, and without an
 * assigned floor it looks up "Ground" by name.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Animation))]
public class Shadow : MonoBehaviour
{
	public Transform Floor;
	
	public Vector2 Offset = new Vector2(0, 0.3f);
	
	private void Start()
	{
		if (renderer.sharedMaterial.shader.name != "Mobile/Transparent/Vertex Color")
		{
			Debug.LogWarning("Shader on shadow material not supported by shadow animation. You use '" + renderer.sharedMaterial.shader.name +
				"' shader on your material, please use 'Mobile/Transparent/Vertex Color' shader instead to get proper result");
		}
		else
		{
			animation.Play();
		}
		
		if ( Floor == null )
		{
			Floor = GameObject.Find("Ground").transform;
		}
	}
	
	private void Update()
	{
		if (Floor == null)
		{
			return;
		}
		
		// X follows the parent, Y follows the floor, and Z stays unchanged.
		gameObject.transform.position = new Vector3(
			gameObject.transform.parent.position.x + Offset.x, 
			Floor.position.y + Offset.y, 
			gameObject.transform.position.z);
		
		// Resetting the world rotation keeps the shadow flat while the parent tilts.
		gameObject.transform.eulerAngles = Vector3.zero;
	}
}
