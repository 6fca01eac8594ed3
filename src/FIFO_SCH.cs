/*
 * Once at startup, passes Bool.False to OVRP_TEST.ovrp_SetAppCPUPriority.
 */
using UnityEngine;

public class FIFO_SCH : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        OVRP_TEST.ovrp_SetAppCPUPriority(Bool.False);
    }
    
    void Update()
    {
        
    }
}
