/*
 * Base for the state machine's states; TransitTo exits this state and enters the new one before
 * making it the context's current state.
 */
using UnityEngine;

public abstract class State
{
    protected StateMachine _context;

    public abstract void OnEnter();
    public abstract void LateUpdate();
    public abstract void OnExit();

    public State(StateMachine context)
    {
        _context = context;
    }

    protected void TransitTo(State newState)
    {
        OnExit();
        newState.OnEnter();
        _context.CurrentState = newState;
    }


}
