/*
 * Plays a one-shot sound when this block's collider hits something: the falling clip for the
 * configured floor collider, the wooden clip for any collider in the configured list, and nothing
 * for other colliders. Both clips share the one required audio source, so its clip is swapped
 * before each Play.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class FireBlockSoundController : MonoBehaviour
{
    #region Properties
    
    [SerializeField]
    private Collider _floor;
    
    [SerializeField]
    private Collider[] _collisionObjects;
    
    [SerializeField]
    private AudioClip _fallingSound;
    
    [SerializeField]
    private AudioClip _woodenCollision;
    
    private AudioSource _audioSource;
    
    #endregion Properties
    
    #region MonoBehaviour
    
    protected void Start()
    {
        _audioSource = gameObject.GetComponent<AudioSource>(); 
        // Looping is forced off so each hit sounds once. Play restarts the clip if an earlier hit
        // is still sounding.
        _audioSource.loop = false;
    }
    
    protected void OnCollisionEnter(Collision collision)
    {
        // set falling sound if block falls to the floor
        if (collision.collider == _floor)
        {
            if (_audioSource.clip != _fallingSound)
                _audioSource.clip = _fallingSound;
            
            _audioSource.Play();
            return;
        }
        
        // set wooden collision sound if block collides with furniture
        foreach(Collider item in _collisionObjects)
        {
            if (item == collision.collider)
            {
                if (_audioSource.clip != _woodenCollision)
                    _audioSource.clip = _woodenCollision;
                
                _audioSource.Play();
                break;
            }
        }
    }
    
    #endregion MonoBehaviour
}
