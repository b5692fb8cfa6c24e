/*
 * Tracks which app screen is current and announces changes as notifications. A lazily created
 * singleton builds one State per screen and starts in Loading. ChangeState posts the old state's
 * exit notification, then the new state's enter notification, which carries the state just left.
 * Screens react by observing names such as "HomeOnEnter", posted through a NotificationCenter that
 * NC attaches to the same GameObject.
 */
using System;
using UnityEngine;

public class StateMachine : MonoBehaviour
{
    public State Loading { get; private set; }
    public State NoCamera { get; private set; }

    public State Home { get; private set; }
    public State Gallery { get; private set; }

    public State Countdown { get; private set; }
    public State Recording { get; private set; }
    public State RecordingFinished { get; private set; }
    public State AppearOnTV { get; private set; }
    public State Upload { get; private set; }

    public State Menu { get; private set; }
    public State About { get; private set; }
    public State Tips { get; private set; }
    public State Exclusives { get; private set; }
	
    /// <summary>
    /// previousState holds only the state before the latest change, not a history.
    /// </summary>
    private State currentState, previousState;

    private static StateMachine instance;
    public static StateMachine Instance
    {
        get
        {
            if (!instance)
            {
                GameObject stateMachineGO = new GameObject("StateMachine");
                // instance is assigned before Init runs, so the State constructors that read
                // Instance get this object instead of creating another.
                instance = stateMachineGO.AddComponent<StateMachine>();
                instance.Init();
                DontDestroyOnLoad(instance);
            }
            return instance;
        }
    }
    
    private static NotificationCenter nc;
    public static NotificationCenter NC
    {
        get
        {
            if (nc == null)
            {
                nc = Instance.gameObject.AddComponent<NotificationCenter>();
                DontDestroyOnLoad(nc);
            }
            return nc;
        }
    }

    private void Init()
    {
        Loading = new State("Loading");
        NoCamera = new State("NoCamera");

        Home = new State("Home");
        Gallery = new State("Gallery");

        Countdown = new State("Countdown");
        Recording = new State("Recording");
        RecordingFinished = new State("RecordingFinished");
        AppearOnTV = new State("AppearOnTV");
        Upload = new State("Upload");

        Menu = new State("Menu");
        About = new State("About");
        Tips = new State("Tips");
        Exclusives = new State("Exclusives");

        currentState = Loading;
        previousState = null;
    }

    public void ChangeState(State newState)
    {
        // keep a record of previous state
        State tempState = currentState;
        previousState = tempState;

        // store the new state
        NC.PostNotification(currentState.OnExit);
        // The old state's exit has already been posted while currentState still held it; only now
        // does the new state take over.
        currentState = newState;

        // Each State keeps a single enter notification object, so this field is overwritten on
        // every entry.
        currentState.OnEnter.previousState = tempState;
        NC.PostNotification(currentState.OnEnter);
    }

    /// <summary>
    /// Swaps back and forth: after changing from Home to Gallery, this enters Home and
    /// previousState becomes Gallery, so calling it again returns to Gallery. Before the first
    /// change previousState is null and nothing happens.
    /// </summary>
    public void ChangeToPreviousState()
    {
        if (previousState != null)
        {
            ChangeState(previousState);
        }
    }

    /// <summary>
    /// Compares references, so only State objects taken from this instance match.
    /// </summary>
    public bool IsStateCurrent(State state)
    {
        if (currentState == state)
            return true;
        return false;
    }

    public class State
    {
        String stateName;
        public StateExitNotification OnExit;
        public StateEnterNotification OnEnter;

        public State(String stateName)
        {
            this.stateName = stateName;
            // Each name is the state name plus a suffix; for example, "Home" gives "HomeOnExit"
            // and "HomeOnEnter".
            OnExit = new StateExitNotification(stateName + "OnExit");
            OnEnter = new StateEnterNotification(stateName + "OnEnter");
        }

        public override String ToString()
        {
            return "State: " + stateName;
        }

        public class StateExitNotification : Notification
        {
            public StateExitNotification(String stateName) : base(StateMachine.Instance, stateName)
            { }
        }

        public class StateEnterNotification : Notification
        {
            public State previousState;
            public StateEnterNotification(String stateName) : base(StateMachine.Instance, stateName)
            { }
        }
    }
}
