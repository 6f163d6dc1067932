using UnityEngine;
using System.Collections;

/// <summary>
/// Pairs each fire with its smoke and the collider that puts it out, fading the fire while that
/// collider keeps hitting it, then fading the smoke once the fire is gone.
/// </summary>
public class Extintion : MonoBehaviour
{
    #region Public Properties
    
    [HideInInspector]
    public FireSmokePair[] FireSmokePairs;
    
    #endregion Public Properties
    
    #region Private Properties
    
    // Time in seconds between checking the end of the extinguishing
    [SerializeField]
    private float _extintionCheckTime = 0.5f;
    
    // Node in the scene, which is sent message, that the fire completely off
    [SerializeField]
    private string _onExtintionFinish = "ExtintionFinish";
    
    #endregion Private Properties
    
    #region Events
    
    public delegate void ExtintionStartHandler(GameObject fire);
    public event ExtintionStartHandler OnExtintionStart;
    
    public delegate void ExtintionStopHandler(GameObject fire);
    public event ExtintionStopHandler OnExtintionStop;
    
    public delegate void ExtintionFinishHandler(GameObject fire);
    public event ExtintionFinishHandler OnExtintionFinish;
    
    #endregion Events
    
    #region Container
    
    [System.Serializable]
    public class FireSmokePair
    {
        #region Public Properites
        
        // fire and smoke, which are controlled
        public ParticleSystem Fire;
        public ParticleSystem Smoke;
        
        // collider for extinguishing, which locate like extinguiser nozzle
        public GameObject FireCollider;
        
        // flags - status of extinguish action
        [HideInInspector]
        public bool IsExtintionNow;
        [HideInInspector]
        public bool IsExtintionFinish;
        
        // time collider touching fire particles
        [HideInInspector]
        public float ExtingtionProgressTime;
        #endregion Public Properites
        
        #region Private Properties
        
        // emission rate of the fire
        public float MaxFireEmissionRate = 5.0f;
        
        // time in seconds on which fire will be extinguished
        public float ExtintionTime = 5.0f;
        
        // time in seconds on which smoke will be extinguished
        public float SmokeFadeoutTime = 3.0f;

        // emission rate of the smoke
        public float MaxSmokeEmissionRate = 3.0f;
        
        #endregion Private Properties
    }
    
    #endregion Container

    #region MonoBevaviour Callbacks
    
    private void OnParticleCollision(GameObject other)
    {
        foreach(FireSmokePair pair in FireSmokePairs)
        {
            if (other == pair.FireCollider)
            {
                // save time when particles of the fire collide with collider
                pair.ExtingtionProgressTime = Time.timeSinceLevelLoad;
                // Starts a new check on every collision, so several checks can run at once; each
                // one compares the stamp above after a wait.
                StartCoroutine("ExtintionCheck");
                
                // execute start event if it is first time with this collider
                if (!pair.IsExtintionNow)
                {
                    // Start fires only on the first hit of a run; the flag is cleared again by
                    // ExtintionCheck when the hits stop.
                    pair.IsExtintionNow = true;
                    if (OnExtintionStart != null)
                        OnExtintionStart.Invoke(pair.FireCollider);
                }
            }
        }
    }

    private void Update()
    {
        foreach(FireSmokePair pair in FireSmokePairs)
        {
            if (pair.IsExtintionNow)                
            {
                // decrease emission rate of fire particles if the process of extinguishing is
                // going on and the fire is visible
                if (pair.Fire.emissionRate > 0)
                    pair.Fire.emissionRate -= (pair.MaxFireEmissionRate / pair.ExtintionTime) * Time.deltaTime;
                
                // change status on extinguish finilized and hide the fire
                if (pair.Fire.emissionRate <= 0 && pair.FireCollider.activeInHierarchy)
                {
                    pair.FireCollider.SetActive(false);
                    pair.IsExtintionFinish = true;
                    // The scene message and the event are both sent after IsExtintionFinish is
                    // set, so listeners already see the finished state.
                    SceneMessenger.Instance.Send(_onExtintionFinish, pair, null);
                    // call event if it is needed
                    if (OnExtintionFinish != null)
                        OnExtintionFinish.Invoke(pair.FireCollider);
                }
            }
            else if (!pair.IsExtintionFinish)
            {
                // increase emission rate of fire particles up to maximum if the process of extinguishing is 
                // not going on and the fire is not put out
                if (pair.Fire.emissionRate < pair.MaxFireEmissionRate)
                    pair.Fire.emissionRate += (pair.MaxFireEmissionRate / pair.ExtintionTime) * Time.deltaTime;
            }
            
            // check if the fire was extinguished
            if (pair.IsExtintionFinish)
            {
                // decrease smoke when it is visible 
                if (pair.Smoke.emissionRate > 0)
                    pair.Smoke.emissionRate -= (pair.MaxSmokeEmissionRate / pair.SmokeFadeoutTime) * Time.deltaTime;
                
                // disable smoke component if it is not visible
                if (pair.Smoke.emissionRate <= 0)
                    pair.Smoke.gameObject.SetActive(false);
            }
        }
    }
    
    #endregion MonoBevaviour Callbacks
    
    #region IEnumerator
    
    // this method calculate time how a the fire source is near with the collider
    // which just collided with fire
    private IEnumerator ExtintionCheck()
    {
        foreach(FireSmokePair currPair in FireSmokePairs)
        {
            // Only a pair being put out is checked, so one not sprayed neither stops the pass nor
            // gets a stop event.
            if (!currPair.IsExtintionNow)
                continue;
            // The stamp is read before the wait; if no collision wrote a newer time within
            // _extintionCheckTime, spraying is taken as stopped.
            float tmp = currPair.ExtingtionProgressTime;
            yield return new WaitForSeconds(_extintionCheckTime);
            currPair.IsExtintionNow = tmp == currPair.ExtingtionProgressTime ? false : true;
            // stop executing if collider not collide with fire particles
            if (!currPair.IsExtintionNow)
            {
                // call event if it is needed
                if (OnExtintionStop != null)
                    OnExtintionStop.Invoke(currPair.FireCollider.gameObject);
                // Stops every running ExtintionCheck started by name, so the pairs after this one
                // are not checked in this pass.
                StopCoroutine("ExtintionCheck");
            }
        }
    }
    
    #endregion IEnumerator
}
