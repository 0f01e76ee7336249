/*
 * Times out a hit effect. Once Duration has elapsed since enabling, the object is destroyed, or it
 * is deactivated and returned to Pool when a pool is set and AutoDestroy is off.
 */
using System.Collections.Generic;
using UnityEngine;

public class OnHitFx : MonoBehaviour
{
    public bool AutoDestroy;
    public float Duration;
    public bool UseHeroHeight;
    public bool LookAtTarget;

    private float _remainingDuration;

    public List<GameObject> Pool { get; set; }

    void OnEnable()
    {
        // This resets on every enable, so a reused pooled object gets its full lifetime again.
        _remainingDuration = Duration;
    }

    void Update()
    {
        _remainingDuration -= Time.deltaTime;
        if (_remainingDuration <= 0)
        {
            if (AutoDestroy || Pool == null)
            {
                GameObject.Destroy(gameObject);
            }
            else
            {
                gameObject.SetActive(false);
                Pool.Add(gameObject);
            }
        }
    }
}
