/*
 * Destroys its game object the configured number of seconds after Start.
 */
using UnityEngine;

public class SelfDestruct : MonoBehaviour
{
    [SerializeField]
    private float time;

    void Start()
    {
        Destroy(this.gameObject, time);
    }
}
