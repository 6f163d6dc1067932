/*
 * Sets _actor active or inactive, according to _value, whenever _message is sent. It subscribes in
 * Start and removes its handlers only in OnDestroy, so it also reacts while disabled.
 */
using UnityEngine;

public class SendMessageActivator : MonoBehaviour {

	[SerializeField] private string _message;
	[SerializeField] private GameObject _actor;
	[SerializeField] private bool _value = true;

	// Use this for initialization
	void Start ()
	{
		SceneMessenger.Instance.Subscribe(_message, OnMessage);
	}

	void OnDestroy()
	{
		SceneMessenger.Instance.Unsubscribe(this);
	}

	void OnMessage(SceneMessage message)
	{
		_actor.SetActive(_value);
	}
}
