using TMPro;
using UnityEngine;

/// <summary>
/// Tutorial that cycles Place, Press and Pull for whichever hand is closer to this anchor.
/// </summary>
public class HandAnchorTutorial : MonoBehaviour {

    public Transform ghostHand;
    public TextMeshProUGUI tutorialText;

    public GameObject controllerPressIcon;
    public GameObject controllerPullIcon;

    Player player;
    Transform closestHand;

    public float handDetectionRadius = 4.0f;

    float closestHandDistance = 100000f;

    enum HandTutorialState {
        Place,
        Press,
        Pull
    }

    HandTutorialState tutorialState;

    private void Awake() {
        // Saved in Awake so the flips in Update always start from the authored scale and never
        // build on each other.
        defaultGhostHandScale = ghostHand.transform.localScale;
    }

    void Start() {
        player = FindObjectOfType<Player>();
        EnterState(HandTutorialState.Place);
    }

    Vector3 defaultGhostHandScale;
    // Update is called once per frame
    void Update() {
        // Player is found in Start; if the scene has none, this line throws every frame.
        float leftHandDistanceToAnchor = Vector3.Distance(player.handLeft.transform.position, transform.position);
        float rightHandDistanceToAnchor = Vector3.Distance(player.handRight.transform.position, transform.position);

        bool isPressingButton = false;
        Vector3 ghostScale = defaultGhostHandScale;

        // On a tie the right hand is chosen.
        if (leftHandDistanceToAnchor < rightHandDistanceToAnchor) {
            closestHand = player.handLeft.transform;
            closestHandDistance = leftHandDistanceToAnchor;
            isPressingButton = InputReader.LeftMoveButtonPress;
        } else {
            // Mirroring X turns the left-hand ghost model into a right hand.
            ghostScale.x = ghostScale.x * -1f;
            closestHand = player.handRight.transform;
            closestHandDistance = rightHandDistanceToAnchor;
            isPressingButton = InputReader.RightMoveButtonPress;
        }

        // Update the ghost hand to look at the right orientation
        ghostHand.transform.localScale = ghostScale;


        if (tutorialState == HandTutorialState.Place) {

            // Copies local rotation, so it lines up only when the hand and the ghost share parent
            // orientation.
            ghostHand.transform.localRotation = closestHand.transform.localRotation;

            // Hand is within range, move to press state
            if (closestHandDistance <= handDetectionRadius) {
                EnterState(HandTutorialState.Press);
            }
        } else if (tutorialState == HandTutorialState.Press) {

            // Check to see if the player is pressing the button, if so, go to the next state
            if (isPressingButton) {
                // Leaving the radius is checked after this, so moving away takes priority over a
                // press on the same frame.
                EnterState(HandTutorialState.Pull);
            }

            // The player walked away, put them back in a place state
            if (closestHandDistance >= handDetectionRadius) {
                // Exactly on the radius counts as inside for Place but outside here, so the states
                // swap at that distance.
                EnterState(HandTutorialState.Place);
            }


        } else if (tutorialState == HandTutorialState.Pull) {
            // The player has released the trigger, move to the press state
            if (!isPressingButton) {
                // Walking away while pulling is not checked; release first returns to Press.
                EnterState(HandTutorialState.Press);
            }

        }
    }

    /// <summary>
    /// Hides every cue first so that each state only has to turn on its own.
    /// </summary>
    void EnterState(HandTutorialState state) {
        tutorialState = state;

        // Disable all the tutorial stuff
        controllerPressIcon.SetActive(false);
        controllerPullIcon.SetActive(false);
        ghostHand.gameObject.SetActive(false);

        switch (tutorialState) {
            case HandTutorialState.Place:
                tutorialText.text = "Place Hand Here";
                ghostHand.gameObject.SetActive(true);
                break;
            case HandTutorialState.Press:
                tutorialText.text = "Press";
                ghostHand.gameObject.SetActive(true);
                controllerPressIcon.SetActive(true);
                break;
            case HandTutorialState.Pull:
                tutorialText.text = "Pull";
                controllerPullIcon.SetActive(true);
                break;
        }
    }


    void OnDrawGizmos() {
        Gizmos.DrawWireSphere(transform.position, handDetectionRadius);
    }
}
