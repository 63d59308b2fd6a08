using UnityEngine;

/// <summary>
/// Marks the object whose PostProcessVolume holds the vignette; StateMachine reads that volume.
/// </summary>
public class VignetteController : MonoBehaviour
{
}
