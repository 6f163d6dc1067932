/*
 * Shows the hand hint at most once: Start sets HandController.Instance.IsCalled itself before the
 * coroutine, so later instances hide the hand. The hand appears after _waitingTime, and the
 * completion callback of the tk2dAnimatedSprite fades it out.
 */
using UnityEngine;
using System.Collections;

public class HelpingHandProgressController : MonoBehaviour 
{
	[SerializeField]
	private Animation _handAnimation;
	[SerializeField]
	private tk2dAnimatedSprite _progressAnimation;
	
	[SerializeField]
	private GameObject _hand;
	
	[SerializeField]
	private float _waitingTime = .5f;
	protected void OnEnable()
	{
		_progressAnimation.animationCompleteDelegate += AnimationCompleteDelegate;
	}
	
	protected void OnDisable()
	{
		_progressAnimation.animationCompleteDelegate -= AnimationCompleteDelegate;
	}
	protected void OnDestroy()
	{
		_progressAnimation.animationCompleteDelegate -= AnimationCompleteDelegate;
	}
	protected void Start()
	{
		if(HandController.Instance.IsCalled)
		{
			_handAnimation.gameObject.SetActive(false);
		}
		if(!HandController.Instance.IsCalled)
		{
			_progressAnimation.renderer.enabled = false;
			// Set before the delay, so an instance whose Start runs meanwhile already sees the
			// flag and hides its hand.
			HandController.Instance.IsCalled = true;
			StartCoroutine(ShowHand());
		}
	}

	protected void StartProgressAnimation()
	{
		_progressAnimation.renderer.enabled = true;
		_progressAnimation.Play();
	}
	
	protected void DisableHand()
	{
		_handAnimation.gameObject.SetActive(false);
	}
	protected IEnumerator ShowHand()
	{
		yield return new WaitForSeconds(_waitingTime);
		_hand.gameObject.SetActive(true);
		_handAnimation.Play("Show");
	}
	private void AnimationCompleteDelegate(tk2dAnimatedSprite sprite, int clipId)
	{
		_handAnimation.Play("FadeOut");
	}
}
