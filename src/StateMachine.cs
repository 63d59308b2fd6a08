/*
 * Central game state shared by keys, gates and the enemy: each frame it counts registered keys,
 * sets the health meter to ten per key and eases the vignette down to match.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public partial class StateMachine : MonoBehaviour
{
    protected GameObject _pathfindingEnemy;

    public List<KeyY> keysInMap = new List<KeyY>() {};
    [SerializeField]
    private List<Gate> allGates = new List<Gate>();

    [SerializeField]
    
    public PostProcessVolume postEffect;
    public VignetteController vignette;
    public Vignette vg;

    [SerializeField]
    private MeterButtons meter;

    public bool isPaused;

    public int AmountOfKeysInMap;

    // Update is called once per frame
    void Update()
    {

        // Keys are recounted every frame from those registered; the meter below is set from this
        // count.
        AmountOfKeysInMap = keysInMap.Count;

        vignette.GetComponent<PostProcessVolume>().profile.TryGetSettings(out vg);

        meter.currentHealth = AmountOfKeysInMap * 10;

        // Example: 3 keys give health 30 and a target of 0.3; an intensity of 0.5 falls by 0.01
        // per frame and reaches it in about 20 frames. It never rises here.
        if(vg.intensity.value > meter.currentHealth/100.0f)
        {
            vg.intensity.value -= 0.01f;
        }
    }
    public void TransitToState(State state)
    {
        // Unlike State.TransitTo, the new state becomes current before its OnEnter runs.
        CurrentState.OnExit();

        CurrentState = state;

        CurrentState.OnEnter();
    }

    public void TransitGate()
    {
        foreach (var gate in allGates)
        {
            gate.SwitchSpriteToNightmare();
        }
    }

    public void BlurPostProcessingEffect(float value)
    {
        postEffect.profile.TryGetSettings(out DepthOfField depthOfField);
        // Only 1, -1 and 0 change the focus distance: 1 gives 1.1, -1 gives -0.9 and 0 gives 3;
        // any other value leaves it as it is.
        if(value == 1.0f || value == -1.0f)
        depthOfField.focusDistance.value = 0.1f + value;

        if (value == 0.0f)
            depthOfField.focusDistance.value = 3f;
    }
}
