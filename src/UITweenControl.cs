using UnityEngine;

/// <summary>
/// A component on the tutorial's score label. TutorialController looks it up and calls nothing on
/// it, so it has no members.
/// </summary>
public class UITweenControl : MonoBehaviour {
}
