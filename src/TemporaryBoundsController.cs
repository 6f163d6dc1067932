/*
 * Handles its own scene messages by showing or hiding a pair of bound objects. It then relays a
 * message to the camera with itself as sender, and Ortho2dCamera reads LeftBound and RightBound
 * from it as temporary scroll limits.
 */
using UnityEngine;

public class TemporaryBoundsController : MonoBehaviour {
    public GameObject LeftBound;
	public GameObject RightBound;

	[SerializeField] private string _turnBoundsOnMessage  = "TurnBoundsOn";
	[SerializeField] private string _turnBoundsOffMessage = "TurnBoundsOff";

	/// <summary>
	/// The camera subscribes under its own serialized message names, whose defaults equal these.
	/// </summary>
	private string _boundTurnOnMessageForCamera = "OnBoundsTurnOn";
	private string _boundTurnOffMessageForCamera = "OnBoundsTurnOff";
	
	private void OnEnable () {
		SceneMessenger.Instance.Subscribe(_turnBoundsOnMessage, TurnBoundsOn);
		SceneMessenger.Instance.Subscribe(_turnBoundsOffMessage, TurnBoundsOff);
	}

	private void OnDisable() {
		SceneMessenger.Instance.Unsubscribe(this);
	}

	private void OnDestroy() {
		SceneMessenger.Instance.Unsubscribe(this);
	}
	
	private void TurnBoundsOn(SceneMessage message) {
		LeftBound.gameObject.SetActive(true);
		RightBound.gameObject.SetActive(true);
		
		SceneMessenger.Instance.Send(_boundTurnOnMessageForCamera, this);
	}
	
	private void TurnBoundsOff(SceneMessage message) {
		LeftBound.gameObject.SetActive(false);
		RightBound.gameObject.SetActive(false);
		
		SceneMessenger.Instance.Send(_boundTurnOffMessageForCamera, this);
	}
}
