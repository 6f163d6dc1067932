/*
 * Changes this object's Rigidbody drag on scene messages: AddDrag raises it by Power, RemoteDrag
 * lowers it by Power, and DefaultDrag resets it to _defaultDrag.
 */
using UnityEngine;

public class DragController : MonoBehaviour 
{
	[SerializeField]
	private float _defaultDrag;
	public float Power;

	private void OnEnable()
	{
		SceneMessenger.Instance.Subscribe("AddDrag", AddDrag);
		SceneMessenger.Instance.Subscribe("RemoteDrag", RemoteDrag);
		SceneMessenger.Instance.Subscribe("DefaultDrag", DefautltDrag);
	}

	private void OnDisable()
	{
		SceneMessenger.Instance.Unsubscribe(this);
	}

	private void OnDestroy()
	{
		SceneMessenger.Instance.Unsubscribe(this);
	}

	private void AddDrag(SceneMessage message)
	{
		// An add followed by a remove returns to the earlier drag, as long as Power did not change
		// in between.
		gameObject.rigidbody.drag = gameObject.rigidbody.drag + Power;
	}

	private void RemoteDrag(SceneMessage message)
	{
		gameObject.rigidbody.drag = gameObject.rigidbody.drag - Power;
	}

	private void DefautltDrag(SceneMessage message)
	{
		gameObject.rigidbody.drag = _defaultDrag;
	}
}
