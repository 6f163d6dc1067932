/*
 * Drives a fireman through four modes chosen by scene messages, each mode enabling the drag
 * collider, the arm control collider or neither. Only the first finger counts. In drag mode a
 * touch that starts on the drag collider moves the fireman with the finger, and lifting it parents
 * the fireman to DragTarget and reports the drop. In control mode the arm holder turns to follow
 * the finger and quenching start and stop signals bracket each press. Start needs children named
 * ArmHolder, DragCollider and ArmControlCollider.
 */
using UnityEngine;

public class FiremanController : MonoBehaviour 
{
  public enum FiremanMode
  {
    dragging = 0,
    waitingForGadjet = 1,
    controlling = 2,
    doingNothing = 3
  }

  public FiremanMode Mode;

  public float MinArmAngle = 10.0f;
  public float MaxArmAngle = 70.0f;

  public float ControllingAngleOffset;
  
  public string HoseName = "hose";

  public string SwitchToHoseWaitModeSignal = "firemanWaitHose";
  public string HoseDropSignal = "dropHose";
  public string SwitchToDragModeSignal = "firemanSwitchToDrag";
  public string SwitchToControlModeSignal = "firemanSwitchToControl";
  public string SwitchToPassiveSignal = "firemanSwitchToPassive";

  public string QuenchingStartSignal = "quenchingStart";
  public string QuenchingStopSignal = "quenchingStop";
  public string FiremanDroppedSignal = "firemanDropped";

  public GameObject DragTarget;

  private Transform _armHolder;

  private Collider _dragCollider;
  private Collider _controlCollider;

  /// <summary>
  /// Starts true, so in control mode the arm follows the finger even without a touch starting on
  /// the control collider, until the first touch up.
  /// </summary>
  private bool _armControlling = true;
  private bool _quenching = false;
  private bool _dragging = false;

  void Start () 
  {
    _armHolder = transform.FindChild("ArmHolder");

    _dragCollider = transform.FindChild("DragCollider").gameObject.collider;
    _controlCollider = transform.FindChild("ArmControlCollider").gameObject.collider;

    // Subscribed in Start and removed only in OnDestroy, so mode messages still change state while
    // the component is disabled.
    SceneMessenger.Instance.Subscribe(SwitchToPassiveSignal, swtchToPassiveMode);
    SceneMessenger.Instance.Subscribe(SwitchToDragModeSignal, swtchToDragMode);
    SceneMessenger.Instance.Subscribe(SwitchToControlModeSignal, swtchToControlMode);
    SceneMessenger.Instance.Subscribe(SwitchToHoseWaitModeSignal, swtchToWaitMode);

    SceneMessenger.Instance.Subscribe(HoseDropSignal, DropHose);
  }

  void swtchToControlMode(SceneMessage message)
  {
    Mode = FiremanMode.controlling;
    _dragCollider.gameObject.SetActive(false);
    _controlCollider.gameObject.SetActive(true);
  }

  void swtchToPassiveMode(SceneMessage message)
  {
    Mode = FiremanMode.doingNothing;
    _dragCollider.gameObject.SetActive(false);
    _controlCollider.gameObject.SetActive(false);
  }

  void Update()
  {

  }

  void OnEnable()
  {
    EasyTouch.On_TouchStart += touchStart;
    EasyTouch.On_TouchDown += touchDown;
    EasyTouch.On_TouchUp += touchUp;
  }

  void OnDisable()
  {
    EasyTouch.On_TouchStart -= touchStart;
    EasyTouch.On_TouchDown -= touchDown;
    EasyTouch.On_TouchUp -= touchUp;
  }

  void OnDestroy()
  {
    EasyTouch.On_TouchStart -= touchStart;
    EasyTouch.On_TouchDown -= touchDown;
    EasyTouch.On_TouchUp -= touchUp;

    SceneMessenger.Instance.Unsubscribe(this);
  }

  void swtchToWaitMode(SceneMessage message)
  {
    Mode = FiremanMode.waitingForGadjet;
    _dragCollider.gameObject.SetActive(false);
    _controlCollider.gameObject.SetActive(false);
  }

  void swtchToDragMode(SceneMessage m)
  {
    // The message data must be the GameObject the fireman will be dropped onto.
    DragTarget = (GameObject)m.Data;
    Mode = FiremanMode.dragging;
    _dragCollider.gameObject.SetActive(true);
    _controlCollider.gameObject.SetActive(false);
  }

  void DropHose(SceneMessage message)
  {
    // Only the mode changes; both colliders keep their current state.
    Mode = FiremanMode.doingNothing;
  }

  public override string ToString()
  {
    return " i am a fireman";
  }

  public void touchStart(Gesture g)
  {
    if(g.fingerIndex != 0)return;
    Ray inputRay = Camera.main.ScreenPointToRay(g.position);

    RaycastHit hit;

    // Raycasts reach 100 units; a touch that misses the active collider leaves the flag unchanged.
    if((Mode == FiremanMode.controlling) &&
       _controlCollider.Raycast(inputRay, out hit, 100.0F))
    {
      _armControlling = true;
    }

    if((Mode == FiremanMode.dragging) &&
       _dragCollider.Raycast(inputRay, out hit, 100.0F))
    {
      _dragging = true;
    }
  }

  public void touchDown(Gesture g)
  {
    if(g.fingerIndex != 0)return;
    Ray inputRay = Camera.main.ScreenPointToRay(g.position);

    if(Mode == FiremanMode.controlling)
    {
      if(_armControlling)
      {
        // QuenchingStart goes out once per press, on the first touch-down frame in control mode.
        if(!_quenching)
        {
          _quenching = true;
          SceneMessenger.Instance.Send(QuenchingStartSignal);
        }

        float armAngle;
        float offset = ControllingAngleOffset;

        Vector2 pos = new Vector2(inputRay.origin.x, inputRay.origin.y)-
                      new Vector2(_armHolder.position.x, _armHolder.position.y);
        
        // Angle from the arm holder to the finger in degrees, shifted by 90 so a finger straight
        // below gives 0.
        armAngle = Mathf.Atan2(pos.y, pos.x) / Mathf.PI * 180.0f + 90.0f;

        // The offset is added after conversion, so it is in radians. With the defaults, sine 0
        // gives 10, sine 1 gives 70 and sine -1 gives -50.
        armAngle = Mathf.Sin(armAngle*Mathf.PI/180.0f+offset)*(MaxArmAngle-MinArmAngle)+MinArmAngle;
        
        _armHolder.rotation = Quaternion.AngleAxis(armAngle, new Vector3(0.0f, 0.0f, 1.0f));
      }
    }

    if(Mode == FiremanMode.dragging)
    {
      if(_dragging)
      {
        // The ray origin from the main camera gives the finger's world x and y; the fireman keeps
        // its own z.
        transform.position = new Vector3(inputRay.origin.x, inputRay.origin.y, transform.position.z);
      }
    }
  }

  public void touchUp(Gesture g)
  {
    if(g.fingerIndex != 0)return;
    // Lifting the first finger anywhere ends quenching and arm control.
    if(_quenching)
    {
      _quenching = false;
      SceneMessenger.Instance.Send(QuenchingStopSignal);
    }

    if(_armControlling)
    {
      _armControlling = false;
    }

    if(_dragging)
    {
      _dragging = false;
      // Snaps the fireman onto the target's origin with unit scale and no local rotation, then
      // sends the target as data; Mode stays dragging.
      if(DragTarget!=null)
      {

        transform.parent = DragTarget.transform;
        transform.localScale = Vector3.one;
        transform.localRotation = Quaternion.identity;
        transform.localPosition = Vector3.zero;

        SceneMessenger.Instance.Send(FiremanDroppedSignal, this, DragTarget);
      }
    }
  }
}
