/*
 * Shows a pop-up message that raises OnComplete _delay seconds after Show, unless Hide runs first.
 * _hide guards Show and Hide, so repeated calls neither replay the animation nor restart the
 * timer. The pop-up is placed once, a few frames after start: beside the sender renderer if one is
 * set, otherwise at the screen centre.
 */
using System.Collections;
using UnityEngine;

public class DelayMessageView : MonoBehaviour {

    public delegate void Complete();
    public event Complete OnComplete;

    public GameObject Text;
    public GameObject Left;
    public GameObject Right;
	public GameObject Bar;

    private tk2dSpriteAnimator _animator;

    private bool _hide = true;
    
    [SerializeField] private float _delay = 3.0f;
	[SerializeField] private Renderer _senderRenderer;

	public string SandingMessageMessage;

    private void Start(){
        _animator = GetComponent<tk2dSpriteAnimator>();
    }
    
    private void Update(){
		// _step counts Update calls and stops at 5, so placement runs exactly once, on the fifth
		// frame.
		if (_step == 4) {
			if (_senderRenderer == null) {
				SetDefaultPosition();
			} else {
				SetParrentPosition();
			}
		}
		
		if (_step != 5) {
			_step ++;
		}
	}

    public void Show(){
        if (_hide){
            gameObject.animation.Play("InfoPopUpShow");
            _hide = false;
            StartCoroutine("Ping");
            _animator.Play("delay");
        }
    }

    public void Hide(){
        if (!_hide){
            gameObject.animation.Play("InfoPopUpShowHide");
            _hide = true;
            StopCoroutine("Ping");
            _animator.Stop();
            _animator.SetFrame(3);
        }
    }

    private void SetDefaultPosition(){
        // This is the centre of the screen, 10 units in front of the main camera.
        gameObject.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2f, Screen.height / 2f, 10));
        Debug.Log(gameObject.transform.position);
    }

	private int _step;
	private float _widthText;
	public float MessageOffSetX;

    private void SetParrentPosition() {
		// Puts the pop-up left of the sender by the widths of the text and right sprite plus
		// MessageOffSetX, level with the sender.
		gameObject.transform.position = new Vector3(_senderRenderer.transform.position.x - Text.renderer.bounds.size.x - Right.renderer.bounds.size.x - MessageOffSetX,
			_senderRenderer.transform.position.y, _senderRenderer.transform.position.z);
	}

	private IEnumerator Ping(){
        yield return new WaitForSeconds(_delay);
        
        if (OnComplete != null)
            OnComplete();
    }
}
