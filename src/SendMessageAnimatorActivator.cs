/*
 * Sets enabled on every Animator in _actors to _value when _message arrives. It listens only while
 * the component is enabled.
 */
using System;
using UnityEngine;

public class SendMessageAnimatorActivator : MonoBehaviour {

    [SerializeField] private string _message;
    [SerializeField] private Animator[] _actors;
    [SerializeField] private bool _value = true;

    void OnEnable()
    {
        SceneMessenger.Instance.Subscribe(_message, OnMessage);
    }

    void OnDisable()
    {
        SceneMessenger.Instance.Unsubscribe(this);
    }

    void OnMessage(SceneMessage message)
    {
        foreach (var actor in this._actors)
            actor.enabled = _value;
    }
}
