/*
 * Only exposes a CanvasGroup reference for other code to set; it has no behaviour of its own.
 */
using UnityEngine;
using Managers;
using BaseClasses;

public class PFBlackBackground : MonoBehaviour
{
    public CanvasGroup CG;
}
