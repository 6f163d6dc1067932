/*
 * Plays this object's legacy animation when the scene message named in the inspector arrives,
 * listening only while enabled and unsubscribing on disable or destroy.
 */
using UnityEngine;

public class AnimationStarter : MonoBehaviour
{
  [SerializeField]
  private string _startAnimationMessage;

  private void OnEnable()
  {
    SceneMessenger.Instance.Subscribe(_startAnimationMessage, StartAninmation);
  }

  private void OnDisable()
  {
    SceneMessenger.Instance.Unsubscribe(this);
  }

  private void OnDestroy()
  {
    SceneMessenger.Instance.Unsubscribe(this);
  }

  private void StartAninmation(SceneMessage message)
  {
    animation.Play();
  }
}
