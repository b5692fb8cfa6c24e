using UnityEngine;

public class PepperoniDestroy : StateMachineBehaviour {
    bool started;
	// OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        base.OnStateEnter(animator, stateInfo, layerIndex);

        if (!stateInfo.IsName("Empty")) {
            started = true;
        } else {
            started = false;
            animator.gameObject.SetActive(true);
        }
	}

    // OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
	override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, UnityEngine.Experimental.Director.AnimatorControllerPlayable controller) {
        base.OnStateUpdate(animator, stateInfo, layerIndex, controller);
        
        if (started && stateInfo.normalizedTime >= 1.0f) {
            animator.gameObject.SetActive(false);
            started = false;
        }
	}
}
