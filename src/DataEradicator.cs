/*
 * Defines a component whose Awake hook performs no work.
 */
using UnityEngine;

public class DataEradicator : MonoBehaviour {

    void Awake () {

    }
}
