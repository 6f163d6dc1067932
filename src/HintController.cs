/*
 * Swaps a hint sprite on a scene message: ChangeHint plays the animation and stores message.Data,
 * which must be a boxed int, and Change later copies it into spriteId, so the sprite changes only
 * when Change runs.
 */
using UnityEngine;

public class HintController : MonoBehaviour
{
	private tk2dSprite _hintSprite;

	private int _spriteNumber;

	[SerializeField]
	private string ChangeHintMessage = "ChangeHint";

	private void Start()
	{
		SceneMessenger.Instance.Subscribe(ChangeHintMessage, ChangeHint);
		_hintSprite = GetComponent<tk2dSprite>();
		_spriteNumber = 1;
	}

	private void ChangeHint(SceneMessage message)
	{
		animation.Play();
		_spriteNumber = (int)message.Data;
	}

	private void Change()
	{
		_hintSprite.spriteId = _spriteNumber;
	}
}
