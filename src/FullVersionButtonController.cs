/*
 * Lays out a button around localized text and animates it on touch. Start centres the text and bar
 * on this object, puts the end caps at the text's edges and sizes the box collider to cover all of
 * it. EasyTouch presses and releases on this object play the animation forward and then backward.
 */
using UnityEngine;

public class FullVersionButtonController : MonoBehaviour
{
	public GameObject Text;

	public GameObject Left;

	public GameObject Right;

	public GameObject Bar;

	private void Start()
	{
		Text.GetComponent<tk2dTextMesh>().text = Localization.Instance.Strings[Application.loadedLevelName];
		// Commit rebuilds the mesh so the bounds measured next match the new text.
		Text.GetComponent<tk2dTextMesh>().Commit();
		float textWidth = Text.renderer.bounds.size.x;
		Text.transform.position = new Vector3(transform.position.x, transform.position.y, Text.transform.position.z);
		Bar.transform.position = new Vector3(Text.transform.position.x, transform.position.y, Bar.transform.position.z);
		Left.transform.position = new Vector3(Bar.transform.position.x - textWidth / 2f, transform.position.y, Left.transform.position.z);
		Right.transform.position = new Vector3(Bar.transform.position.x + textWidth / 2f, transform.position.y, Right.transform.position.z);
		// With the bar at unit scale, a 4-unit text over a 2-unit bar gives x scale 2, so the bar
		// spans the text exactly.
		Bar.transform.localScale = new Vector3(textWidth / Bar.renderer.bounds.size.x, 1f, 1f);
		((BoxCollider)collider).size = new Vector3(textWidth + Left.renderer.bounds.size.x + Right.renderer.bounds.size.x, Bar.renderer.bounds.size.y, 1f);
	}

	private void OnEnable()
	{
		EasyTouch.On_TouchUp += OnTouchUp;
		EasyTouch.On_TouchStart += OnTouchStart;
	}

	private void OnDisable()
	{
		EasyTouch.On_TouchUp -= OnTouchUp;
		EasyTouch.On_TouchStart -= OnTouchStart;
	}

	private void OnDestroy()
	{
		EasyTouch.On_TouchUp -= OnTouchUp;
		EasyTouch.On_TouchStart -= OnTouchStart;
	}

	private void OnTouchStart(Gesture gesture)
	{
		if (gesture.pickObject == gameObject)
		{
			animation[animation.clip.name].speed = 1f;
			animation.Play();
		}
	}

	private void OnTouchUp(Gesture gesture)
	{
		if (gesture.pickObject == gameObject)
		{
			animation[animation.clip.name].speed = -1f;
			animation.Play();
		}
	}
}
