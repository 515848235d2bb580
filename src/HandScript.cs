/*
 * Puts this object's trail on the "Player" sorting layer at order 100 when it starts.
 */
using UnityEngine;
using DG.Tweening;

public class HandScript : MonoBehaviour {

    void Start ()
    {
        TrailRenderer trailRenderer = GetComponent< TrailRenderer >();
        trailRenderer.sortingLayerName = "Player";
        trailRenderer.sortingOrder = 100; // wyzej niz inny sorting
    }

}
