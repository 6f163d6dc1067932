/*
 * Burns a sprite away over time. A coroutine started in Start darkens the sprite step by step,
 * then puffs smoke and hides it. Two seconds later it lets the rack's rigidbodies fall and
 * detaches the rack from its parent.
 */
using System.Collections;
using UnityEngine;

public class Combustion : MonoBehaviour {

	[SerializeField] private tk2dSprite _burningObject;
	[SerializeField] private ParticleSystem _smoke;
	[SerializeField] private ParticleSystem _dust;

	[SerializeField] private GameObject _rackParent;
	[SerializeField] private float _burningTime = 5.0f;

	private void Start() {
		StartCoroutine("CombustionTimer");
	}

    private IEnumerator CombustionTimer(){
		var tmpCol = _burningObject.color;
	    // Each step darkens RGB by 0.01, and the wait per step spreads the steps down to red 0.2
	    // over _burningTime.
	    var timeDecrement = _burningTime * 0.01f / (_burningObject.color.r - 0.2f);

        // Starting at red 1.0 with _burningTime 5, each wait is 0.0625 s and 80 steps take 5 s.
        while (_burningObject.color.r > 0.2f){
			tmpCol -= new Color(0.01f, 0.01f, 0.01f, 0.0f);
			_burningObject.color = tmpCol;
            yield return new WaitForSeconds(timeDecrement);
		}
		
		_smoke.Emit(50);

		_burningObject.renderer.enabled = false;
		yield return new WaitForSeconds(2f);

        foreach (var child in _rackParent.GetComponentsInChildren<Rigidbody>()) {
		    child.isKinematic = false;
        }

        _rackParent.transform.parent = null;
	}
}
