/*
 * Simulates loading: the bar starts at a random value and rises by 0.15 to 0.25 every 0.1 to 0.5
 * seconds; disabling fills it.
 */
using UnityEngine;

public class ProgressBar : MonoBehaviour
{
    private float _updateTime;

    void Start()
    {
        GetComponent<tk2dUIProgressBar>().Value = Random.Range(0.05f, 0.6f);
        _updateTime = Random.Range(0.1f, 0.5f);
    }

	void OnDisable()
	{
		var bar = GetComponent<tk2dUIProgressBar>();
		
		if (bar)
			bar.Value = 1;
	}
	
	void Update()
    {
        _updateTime -= Time.deltaTime;
        if (_updateTime < 0)
        {
            _updateTime = Random.Range(0.1f, 0.5f);
            GetComponent<tk2dUIProgressBar>().Value += Random.Range(0.15f, 0.25f);
        }
    }
}
