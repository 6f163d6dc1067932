/*
 * Snaps a touched piece onto one of its listed position triggers and glides it there. EasyTouch
 * events set _isTouched. OnTriggerStay, and OnTriggerEnter when the telescopic flag is set, check
 * overlap with a trigger from _positionTriggers, apply the optional setup steps, fix the start and
 * end points, send _message through SceneMessenger and set _inAction. Update then interpolates the
 * position, and optionally the rotation, from that start time. Nothing here resets _inAction, so a
 * piece is placed only once.
 */
using UnityEngine;

public class CastlePartController : MonoBehaviour {
	[SerializeField]
	private string			_message 				 = "Score";
	[SerializeField]
	private GameObject[]	_positionTriggers; 		 //Получение позиции для обьекта
	[SerializeField]
	private GameObject 		_positionTrigger; 		 //Объект которой будет учитывать текущую позицию
	[SerializeField]
	private float			_scale;					 // Если 0 скейл меняться не будет
	[SerializeField]
	private float			_zOffset;				 //смещение по z до текущей позиции объекта
	[SerializeField]
	private bool			_resetRotation;			 //сбросить ротацию в 0 после перемещения
	[SerializeField]
	private bool			_changeSpriteInTheEnd;	 //менять спрайт в итоге
	[SerializeField]
	private string			_spriteName;			 //имя спрайта
	[SerializeField]
	private bool			_resetParent;			 //отключить привязку к родителю
	[SerializeField]
	private bool			_destroyColliders;		 //удалить все коллидеры после передвижения
	[SerializeField]
	private bool			_ignoreCollissions;		 //игнорировать коллизию
	[SerializeField]
	private Collider[]		_ignoreTargets;  		 //объект колизия которого будет проигнорирована
	[SerializeField]
	private bool			_disableCinematicZchanger;//отключить  cinematicZchange
	[SerializeField]
	private bool			_disableTouchZChanger;	 //отключить TouchZChanger
	[SerializeField]
	private bool			_telescopicFixPleaseNotUseItInOtherScene; //телескоп фикс.
	[SerializeField]
	private bool			_QtruckFixPleaseNotUseItInOtherScene;
	[SerializeField]
	private bool			_moveX = true;			 	//ограничение движения по х
	[SerializeField]
	private bool			_moveY = true;			 	//ограничение движения по y
	[SerializeField]
	private bool			_moveImmediatelyForZ;	 	//минуя передвижения перемещать на _zOffset
	[SerializeField]
	private bool			_moveImmediatelyOnHalfZoffset;
	[SerializeField]
	private bool			_moveImmediatelyZoffsetOn2;
	[SerializeField]
	private bool			_changeLayer;
	[SerializeField]
	private float			_fixValue;
	[SerializeField]
	private bool			_TouchOnly = true;
	private float 			_startPosZ;
	private bool			_isTouched;
	private bool			_inAction;
	private float 			startTime;
	private float 			Length;
	private Vector3 		_startPosition;
	private Quaternion 		_startRotation;
	private Vector3			_endPosition;   
	/// <summary>
	/// Travel rate is 100 * speed units per second, as used in Update.
	/// </summary>
	public float 			speed = 1.0f;
	//---------------------init------------------------
	void OnEnable()
	{
		// Handlers are added on enable and removed on both disable and destroy, so a disabled
		// piece ignores touches.
		EasyTouch.On_TouchStart += OnTouchStart;
		EasyTouch.On_TouchUp += OnTouchUp;
		
	}
	
	void OnDisable()
	{
		// Unsubscribe 
		EasyTouch.On_TouchStart -= OnTouchStart;
		EasyTouch.On_TouchUp -= OnTouchUp;
	}
	
	void OnDestroy()
	{
		EasyTouch.On_TouchStart -= OnTouchStart;
		EasyTouch.On_TouchUp -= OnTouchUp;
	}

	void Start () {
		_startPosZ = gameObject.transform.position.z;
	}
	//---------------------Touch----------------------
	void OnTouchStart(Gesture gesture)
	{
		
		// Only a touch that picks this object arms it.
		if (gesture.pickObject == gameObject)
		{
			_isTouched = true;
		}
	}
	void OnTouchUp(Gesture gesture)
	{
		// Any touch release clears the flag, even one on another object.
		_isTouched = false;
	}
	void Update () {

		if(_inAction && _positionTrigger!= null)
		{
			// The fraction grows with elapsed time over the fixed Length, and Lerp clamps it at 1.
			// For example, Length 5 and speed 1 give 100 units per second, so the piece arrives
			// after 0.05 s.
			float distCovered = (Time.time-startTime)*100f*speed; 
			float fractionOfJourney = distCovered / Length; 
			transform.position = Vector3.Lerp (_startPosition, _endPosition, fractionOfJourney); 
			if(_resetRotation)
				transform.rotation = Quaternion.Lerp(_startRotation,_positionTrigger.transform.rotation,fractionOfJourney);
		}
		// Unity compares vectors approximately, so once the clamped Lerp lands on _endPosition
		// this sprite swap runs again every frame.
		if(_changeSpriteInTheEnd && transform.position == _endPosition)
			gameObject.GetComponent<tk2dSprite>().SetSprite(_spriteName);
	}
	//---------------------Trigger
	void OnTriggerExit (Collider _isPlace)
	{
		// With this flag set, leaving a listed trigger clears the target, and Update then stops
		// moving the piece even mid-glide, since it needs a non-null _positionTrigger.
		if(_QtruckFixPleaseNotUseItInOtherScene)
		{
			foreach (GameObject temp in _positionTriggers)
			{
				if(temp.collider == _isPlace)
				_positionTrigger = null;
			}
		}
	}
	void OnTriggerStay (Collider _isPlace)
	{
		// When touch-only mode is off, just overlapping a trigger counts as a touch.
		if(!_TouchOnly)
		_isTouched = true;

		// Until placement starts, the target is the listed trigger overlapped now, never an earlier one.
		if(!_inAction)
			_positionTrigger = null;
		// Takes the first listed trigger whose collider is the one overlapped.
		foreach (GameObject temp in _positionTriggers)
		{
			if(_positionTrigger == null && temp.collider == _isPlace)
			_positionTrigger = temp;
		}

		// Placement starts only while the target's collider is still enabled, so a slot whose
		// colliders an earlier piece disabled through _destroyColliders is refused.
		if( _positionTrigger != null && _positionTrigger.collider.enabled && _isTouched && !_inAction)
		{
			// With a nonzero _fixValue, a piece at negative z is moved to z = _fixValue before the
			// start position is captured.
			if(gameObject.transform.position.z < 0 && _fixValue != 0)
				gameObject.transform.position = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y, _fixValue);

			if(_changeLayer)
				gameObject.layer = 29;

			if(_resetParent)
				transform.parent = null;

			if(_destroyColliders)
			{
				foreach(Collider temp in gameObject.GetComponents<Collider>())
					temp.enabled = false;
				foreach(Collider temp in _positionTrigger.GetComponents<Collider>())
					temp.enabled = false;
			}
			if(_ignoreCollissions)
			{
				foreach(Collider temp in _ignoreTargets)
				{
					if(temp.enabled && gameObject.collider.enabled == true)
					Physics.IgnoreCollision(gameObject.collider, temp, true);
					Debug.Log("!");
				}
			}
			if(_disableCinematicZchanger)
				gameObject.GetComponent<cinematicZchange>().enabled = false;
			if(_disableTouchZChanger)
				gameObject.GetComponent<TouchZChanger>().enabled = false;

			_inAction = true;
			// The end point takes the trigger's position, keeps the current x or y when movement
			// on that axis is off, and uses _zOffset as an absolute z, not added to the current
			// one.
			_endPosition = _positionTrigger.transform.position;
			if(!_moveX)
			_endPosition.x = gameObject.transform.position.x;
			if(!_moveY)
			_endPosition.y = gameObject.transform.position.y;
			_endPosition.z = _zOffset;
			// The immediate z moves run in order, and later ones override or add: with _zOffset
			// -4, the first sets z to -4, the second to -2, and the third adds 2 to whatever z is
			// then.
			if(_moveImmediatelyForZ)
			gameObject.transform.position = new Vector3(gameObject.transform.position.x,
			                                            gameObject.transform.position.y,
			                                            _zOffset);

		     if(_moveImmediatelyOnHalfZoffset)
		     gameObject.transform.position = new Vector3(gameObject.transform.position.x,
		                                                 gameObject.transform.position.y,
		                                                 _zOffset/2);

			if(_moveImmediatelyZoffsetOn2)
				gameObject.transform.position = new Vector3(gameObject.transform.position.x,
				                                            gameObject.transform.position.y,
				                                            gameObject.transform.position.z+2);
			 // The start is captured after the immediate moves, so the glide begins from the
			 // adjusted position; the body is then made kinematic so physics does not move it.
			 _startPosition = gameObject.transform.position;
			_startRotation = gameObject.transform.rotation;
			 
			//-----------------------------------

			gameObject.rigidbody.isKinematic = true;

			if(_scale != 0)
			gameObject.GetComponent<tk2dSprite>().scale = new Vector3(_scale,_scale,_scale);

			SceneMessenger.Instance.Send(_message); 

			startTime = Time.time;
			
			// Update needs both startTime and Length, so both are set here, once the start and end
			// points are final.
			Length = Vector3.Distance (_startPosition, _endPosition);
		}
	}
	
	/// <summary>
	/// Runs the same placement as OnTriggerStay, but only on entry. It keeps an existing target
	/// instead of clearing it and does not require the target's collider to be enabled.
	/// OnTriggerStay still runs too, and _inAction lets only the first of the two place the piece.
	/// </summary>
	void OnTriggerEnter (Collider _isPlace)
	{
		if(_telescopicFixPleaseNotUseItInOtherScene)
		{
			if(!_TouchOnly)
			_isTouched = true;
			
			foreach (GameObject temp in _positionTriggers)
			{
				if(_positionTrigger == null && temp.collider == _isPlace)
				_positionTrigger = temp;
			}
			
			if( _positionTrigger != null && _isTouched && !_inAction)
			{
				if(gameObject.transform.position.z < 0 && _fixValue != 0)
					gameObject.transform.position = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y, _fixValue);
				
				if(_changeLayer)
					gameObject.layer = 29;
				
				if(_resetParent)
					transform.parent = null;
				
				if(_destroyColliders)
				{
					foreach(Collider temp in gameObject.GetComponents<Collider>())
						temp.enabled = false;
					foreach(Collider temp in _positionTrigger.GetComponents<Collider>())
						temp.enabled = false;
				}
				if(_ignoreCollissions)
				{
					foreach(Collider temp in _ignoreTargets)
					{
						if(temp.enabled && gameObject.collider.enabled == true)
						{
							Physics.IgnoreCollision(gameObject.collider, temp, true);
							Debug.Log("!");
						}
					}
				}
				if(_disableCinematicZchanger)
					gameObject.GetComponent<cinematicZchange>().enabled = false;
				if(_disableTouchZChanger)
					gameObject.GetComponent<TouchZChanger>().enabled = false;
				
				_inAction = true;
				_endPosition = _positionTrigger.transform.position;
				if(!_moveX)
					_endPosition.x = gameObject.transform.position.x;
				if(!_moveY)
					_endPosition.y = gameObject.transform.position.y;
				_endPosition.z = _zOffset;
				if(_moveImmediatelyForZ)
					gameObject.transform.position = new Vector3(gameObject.transform.position.x,
					                                            gameObject.transform.position.y,
					                                            _zOffset);
				
				if(_moveImmediatelyOnHalfZoffset)
					gameObject.transform.position = new Vector3(gameObject.transform.position.x,
					                                            gameObject.transform.position.y,
					                                            _zOffset/2);
				if(_moveImmediatelyZoffsetOn2)
					gameObject.transform.position = new Vector3(gameObject.transform.position.x,
					                                            gameObject.transform.position.y,
					                                            gameObject.transform.position.z+2);
				_startPosition = gameObject.transform.position;
				_startRotation = gameObject.transform.rotation;
				
				//-----------------------------------
				
				gameObject.rigidbody.isKinematic = true;
				
				if(_scale != 0)
					gameObject.GetComponent<tk2dSprite>().scale = new Vector3(_scale,_scale,_scale);
				
				SceneMessenger.Instance.Send(_message); 
				
				startTime = Time.time;
				
				Length = Vector3.Distance (_startPosition, _endPosition);
			}
		}
	}
}
