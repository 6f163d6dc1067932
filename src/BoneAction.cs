using UnityEngine;

public class BoneAction : MonoBehaviour {
	[SerializeField]
	private GameObject _dog;
	[SerializeField]
	private Collider _bone; 
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	/// <summary>
	/// Only the assigned bone collider entering this trigger fires the dog's BoneInPool animation.
	/// </summary>
	void OnTriggerEnter(Collider _collider){
		if(_collider == _bone)
		_dog.GetComponent<Animator> ().SetTrigger ("BoneInPool");
	}
}
