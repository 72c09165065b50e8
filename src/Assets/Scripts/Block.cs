/*
 * MonoBehaviour whose Start and Update are empty, adding no behavior.
 */
using UnityEngine;

public class Block : MonoBehaviour
{
    private void Start()
    {
        
    }

    private void Update()
    {
        
    }
}
