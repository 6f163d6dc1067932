/*
 * Moves this object onto an attractor in timed steps, starting when a scene message addressed by
 * this GameObject's name lists it as the object to attract. On that message the object records the
 * attractor, sends the configured notifications, reparents itself, disables colliders and the
 * attractor as configured, raises StartAttracting and becomes kinematic. CalculateBlock then
 * splits the remaining move, turn and sprite scale into _countPointForFinish equal steps.
 * TurnAndMoveToFinishState runs each step and reschedules itself with Invoke, and after the last
 * step it applies the finishing effects. Touching the object cancels any pending steps, undoes the
 * finishing effects and lets a new attract begin.
 */
using System;
using UnityEngine;

public class AttractingObject : MonoBehaviour
{
  public delegate void StartAttractingHandler();

  /// <summary>
  /// Static, so handlers hear every instance; raised once per accepted attract with no argument
  /// naming the object.
  /// </summary>
  public static event StartAttractingHandler StartAttracting;

  [SerializeField]
  protected bool _translateTexture;
  [SerializeField]
  protected Transform _textureObject;
  [SerializeField]
  string _preventJointMessage = "SalvateMouse";
  [SerializeField]
  protected string _afterJointMessage = "SalvateMouse";
  [SerializeField]
  protected string _afterBreakJointMessage = "SalvateMouse";
  [SerializeField]
  private int _countPointForFinish = 100;
  [SerializeField]
  Vector3 _spriteSizeAfterJointing = new Vector3(1, 1, 1);
  [SerializeField]
  private bool _giveStarForJointing = false;
  [SerializeField]
  private bool _changeParent = false;
  [SerializeField]
  private Transform _parentAfterJointed;
  [SerializeField]
  private bool _sendPreventJointMessage = false;
  [SerializeField]
  protected bool _sendAfterJointMessage;
  [SerializeField]
  private bool _sendAfterBreakJointMessage;
  [SerializeField]
  private bool _disableAttractingObjectCollider = false;
  [SerializeField]
  private bool _disableAttractorCollider = false;
  [SerializeField]
  private bool _deactivateAttractor = false;
  [SerializeField]
  private float _angularOfFinishState;
  [SerializeField]
  private bool _MoveToBgPosition;

  /// <summary>
  /// Protected so subclasses can keep the body kinematic; TouchStart clears isKinematic only while
  /// this is true.
  /// </summary>
  protected bool _unkinemate = true;

  private tk2dSprite _sprite;

  /// <summary>
  /// Set when an attract is accepted, not when it ends, and cleared only by a touch; while set,
  /// further attract messages are ignored.
  /// </summary>
  private bool _bodyJointed = false;
  private bool _textureTranslated = false;

  /// <summary>
  /// Counts completed steps from 0 up to _countPointForFinish.
  /// </summary>
  private int _timesForMove = 0;
  private float _xDistanceForFinish;
  private float _yDistanceForFinish;
  private float _angle;
  private float _angularForAdding;
  private float _sign;
  private float _angularVelocity;
  private float _textureZOffset;
  private float _textureStartZCoor;
  private Vector3 _textureSizeAdding;

  protected Transform _attractorTransform;

  protected void OnEnable ()
  {
    EasyTouch.On_TouchStart += TouchStart;
    // Senders reach this object through its GameObject name, not a fixed message name.
    SceneMessenger.Instance.Subscribe(gameObject.name, StartAttract);
  }

  protected void OnDisable ()
  {
    EasyTouch.On_TouchStart -= TouchStart;
    SceneMessenger.Instance.Unsubscribe(this);
  }

  protected void OnDestroy ()
  {
    EasyTouch.On_TouchStart -= TouchStart;
    SceneMessenger.Instance.Unsubscribe(this);
  }

  protected void TouchStart(Gesture gesture)
  {
    if (gesture.pickObject == gameObject)
    {
      // Only a completed attract sets _textureTranslated, so the texture goes back to the z saved
      // in Start only after that.
      if (_textureTranslated)
      {
        _textureObject.transform.position = new Vector3(_textureObject.transform.position.x,
                                                        _textureObject.transform.position.y, _textureStartZCoor);
        _textureTranslated = false;
      }
      // A finished attract (jointed, no step pending) gave the star and the joint message.
      if (_bodyJointed && !IsInvoking("TurnAndMoveToFinishState"))
      {
        if (_giveStarForJointing)
        {
          SceneMessenger.Instance.Send("DecrementScore");
        }
                
        if (_sendAfterBreakJointMessage)
        {
          SceneMessenger.Instance.Send(_afterBreakJointMessage);
        }

      }
      // Cleared on any touch of the object, even mid-movement, so the next attract message is
      // accepted again.
      _bodyJointed = false;
      if (_unkinemate)
        rigidbody.isKinematic = false;
      // Stops the self-rescheduling step chain; the object stays where the last step left it.
      CancelInvoke("TurnAndMoveToFinishState");
      _timesForMove = 0;
    }
  }

  private void StartAttract(SceneMessage message)
  {
    // Data layout is [0] attractor, [1] object to attract, [2] object whose z is the texture
    // offset, [3] optional parent.
    if (((GameObject[]) (message.Data))[1] != gameObject)
      return;

    if (_bodyJointed)
      return;

    _textureZOffset = ((GameObject[]) (message.Data))[2].transform.position.z;
    _attractorTransform = ((GameObject[])(message.Data))[0].transform;

    // Tells the attractor, under its own name, which object is coming, with the attractor as data.
    SceneMessenger.Instance.Send(_attractorTransform.name, this, _attractorTransform.gameObject);

    if (_sendPreventJointMessage)
    {
      SceneMessenger.Instance.Send(_preventJointMessage, this);
    }
    
    // With no parent set, the object follows the attractor; a non-null slot 3 in the message then
    // overrides either choice.
    if (_changeParent && !(_parentAfterJointed == null))
    {
      gameObject.transform.parent = _parentAfterJointed;

    }
    else if (_changeParent && _parentAfterJointed == null)
    {
      transform.parent = _attractorTransform;
    }

    if (((GameObject[]) (message.Data))[3] != null)
    {
      transform.parent = ((GameObject[]) (message.Data))[3].transform;
    }

    if (_disableAttractingObjectCollider)
    {
      gameObject.collider.enabled = false;
    }

    if (_disableAttractorCollider)
    {
      _attractorTransform.gameObject.collider.enabled = false;
    }

    if ( _deactivateAttractor )
    {
      _attractorTransform.gameObject.SetActive( false );
    }

    if (StartAttracting != null)
    {
      StartAttracting();
    }

    _bodyJointed = true;
    // Kinematic so physics does not move the body between the scripted steps.
    rigidbody.isKinematic = true;

    CalculateBlock ();
  }

  private void CalculateBlock()
  {
    _angle = gameObject.transform.eulerAngles.z;

    // eulerAngles.z lies in [0, 360). Up to 180 the object turns back to the finish angle, and
    // above that it turns forward to it. For example, 300 with finish 0 turns +60, which is 0.6
    // per step at 100 steps.
    _angularForAdding = _angle - _angularOfFinishState;
    _sign = -1;
    if (_angularForAdding > 180)
    {
      _angularForAdding = _angularOfFinishState + 360 - _angle;
      _sign = 1;
    }
    _timesForMove = 0;
    
    // With the default 100 steps, a 60 degree turn is 0.6 per step.
    _angularVelocity = _angularForAdding / _countPointForFinish;

    // Distances are taken once from the attractor's position at this moment; the steps never
    // change z.
    _xDistanceForFinish = (_attractorTransform.position.x - transform.position.x) / _countPointForFinish;
    _yDistanceForFinish = (_attractorTransform.position.y - transform.position.y) / _countPointForFinish;

    // Measured from the sprite's present scale, so a second attract after a touch does not overshoot.
    // The steps use _sprite, so a tk2dSprite is required.
    Vector3 spriteSizeForAdding = _spriteSizeAfterJointing - _sprite.scale;
    _textureSizeAdding = spriteSizeForAdding / _countPointForFinish;

    StartAttract ();
  }

  protected virtual void StartAttract ()
  {                                    
    // The first step runs after one frame's delta time; subclasses can override how the chain
    // starts.
    Invoke("TurnAndMoveToFinishState", Time.deltaTime);
  }

  private void Start ()
  {
    _textureStartZCoor = _textureObject.transform.position.z;
    _sprite = _textureObject.GetComponent<tk2dSprite>();
  }

  /// <summary>
  /// Each call performs one step and schedules the next, so after _countPointForFinish steps the
  /// else branch runs exactly once.
  /// </summary>
  protected virtual void TurnAndMoveToFinishState()
  {
    if ( _timesForMove < _countPointForFinish )
    {
      _timesForMove++;

      transform.position += new Vector3(_xDistanceForFinish, _yDistanceForFinish, 0);
      // When the angle is below the finish angle the difference is negative; angle 10 with finish
      // 30 gives -0.2, and -1 times that turns +0.2 per step.
      transform.eulerAngles += new Vector3(0, 0, _sign * _angularVelocity);

      _sprite.scale += new Vector3(_textureSizeAdding.x, _textureSizeAdding.y, _textureSizeAdding.z);

      Invoke("TurnAndMoveToFinishState", Time.deltaTime);
    }
    else
    {
      if (_translateTexture)
      {
        _textureObject.transform.position += new Vector3(0, 0, _textureZOffset);
        _textureTranslated = true;
      }
        
      // Paired with DecrementScore in TouchStart, so a touch takes back the point given here.
      if (_giveStarForJointing)
      {
        SceneMessenger.Instance.Send("IncrementScore");
      }
      
      if ( _sendAfterJointMessage )
      {
        SceneMessenger.Instance.Send( _afterJointMessage, this, _attractorTransform);
      }
        
      if(_MoveToBgPosition)
      {
        // Constraints are lifted while the body is set to z 5, then z position and x and y
        // rotation are frozen so it stays at that depth.
        Vector3 pos = transform.gameObject.rigidbody.position;
        transform.gameObject.rigidbody.constraints = RigidbodyConstraints.None;
        transform.gameObject.rigidbody.position = new Vector3(pos.x, pos.y, 5.0f);
        transform.gameObject.rigidbody.constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX |
                                                     RigidbodyConstraints.FreezeRotationY;
        
      }
    }
  }
}
