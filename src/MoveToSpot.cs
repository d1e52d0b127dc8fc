/*
 * Declares an animator state behaviour that overrides none of the StateMachineBehaviour callbacks,
 * so it adds no behaviour to a state.
 */
using UnityEngine;

public class MoveToSpot : StateMachineBehaviour {

}
