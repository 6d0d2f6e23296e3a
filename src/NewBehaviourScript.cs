/*
 * Empty Unity component whose Start and Update callbacks do nothing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
public class NewBehaviourScript : UnityEngine.MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
