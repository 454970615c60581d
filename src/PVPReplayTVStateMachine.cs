/*
 * Provides the singleton machine that drives the replay viewer. The first access builds the chain
 * init → start battle → cleanup → start battle, enters the init state and registers update with
 * MainThreadExecutor. Each polled update advances when the current state reports Finish and
 * otherwise calls its OnUpdate; UI input is forwarded to the current state.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using SimpleJSON;

public class PVPReplayTVStateMachine
{
    public SimpleState currentState;

    static PVPReplayTVStateMachine _instance;
    public static PVPReplayTVStateMachine instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new PVPReplayTVStateMachine();
                ReplayPlayerInitState initState = new ReplayPlayerInitState();
                ReplayPlayerStartBattleState startBattleState = new ReplayPlayerStartBattleState();
                ReplayPlayerCleanUpState endState = new ReplayPlayerCleanUpState();

                initState.SetNextState(startBattleState);
                startBattleState.SetNextState(endState);
                // Loops back so that after cleanup the viewer waits for another replay id.
                endState.SetNextState(startBattleState);

                // Entered before subscribing, so the first polled update already sees an
                // initialized state.
                _instance.start(initState);

                MainThreadExecutor.instance.SubscribeUpdate(_instance.update);
            }

            return _instance;
        }
    }
    public void start(SimpleState startWithState)
    {
        // Doesn't call OnExist on any previous state.
        currentState = startWithState;
        currentState.OnEnter();
    }

    public void update()
    {
        if (currentState != null)
        {
            if (currentState.Status() == SimpleStateStatus.Finish)
            {
                // The transition uses up this update; the new state's OnUpdate first runs on the
                // following one.
                currentState = currentState.ToNextState();
            }
            else
            {
                currentState.OnUpdate();
            }
        }
    }

    public void handleInput(object input)
    {
        if (currentState != null)
        {
            currentState.HandleInput(input);
        }
    }
}
