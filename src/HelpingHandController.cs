/*
 * Shows a hand hint after a delay and replays its "Show" clip until
 * HandController.Instance.IsCalled becomes true, which OnEngineStart sets when the engine-start
 * scene message arrives. Because the flag lives in a singleton, a later Start on any instance
 * hides the hand at once. The tk2d progress animation is hidden at start, and when it completes
 * the hand fades out.
 */
using UnityEngine;
using System.Collections;

public class HelpingHandController : MonoBehaviour 
{
	[SerializeField]
	private Animation _handAnimation;
	[SerializeField]
	private tk2dSpriteAnimator _progressAnimation;
	
	[SerializeField]
	private GameObject _hand;
		
	[SerializeField]
	private float _waitingTime = .5f;

    [SerializeField]
    private float _waitingTimeAfter = 5f;
	
	[SerializeField]
	private string EngineStartedMessage = "onEngineStart";
	
	protected void OnEnable()
	{
		_progressAnimation.AnimationCompleted += AnimationCompleteDelegate;
		SceneMessenger.Instance.Subscribe(EngineStartedMessage, OnEngineStart);
	}
	
	protected void OnDisable()
	{
		_progressAnimation.AnimationCompleted -= AnimationCompleteDelegate;
		SceneMessenger.Instance.Unsubscribe(EngineStartedMessage, OnEngineStart);
	}
	protected void OnDestroy()
	{
		_progressAnimation.AnimationCompleted -= AnimationCompleteDelegate;
		SceneMessenger.Instance.Unsubscribe(EngineStartedMessage, OnEngineStart);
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
		// The flag is checked every _waitingTimeAfter seconds: with 0.5 and 5, the hand shows at
		// 0.5 s, 5.5 s, 10.5 s and so on.
		while(!HandController.Instance.IsCalled)
		{
            _hand.gameObject.SetActive(true);
            _handAnimation.Play("Show");

            yield return new WaitForSeconds(_waitingTimeAfter);
		}
	}
	private void AnimationCompleteDelegate(tk2dSpriteAnimator spriteAnimator, tk2dSpriteAnimationClip spriteAnimationClip)
	{
		_handAnimation.Play("FadeOut");
	}
	private void OnEngineStart(SceneMessage message)
	{
        HandController.Instance.IsCalled = true;
		// Detached so a later completion of the progress clip does not replay the fade.
		_progressAnimation.AnimationCompleted -= AnimationCompleteDelegate;
		_handAnimation.Play("FadeOut");
		// The one-second delay lets "FadeOut" play before the hand object is deactivated.
		Invoke("DisableHand", 1);
	}
}
