/*
 * Forwards being pointed at to the parent button's notifyOnPress object as a NotifyButtonPointedAt
 * message.
 */
using UnityEngine;

public class OptionsPointNotifier : PointNotifier {

    DiageticButton button;

    void Start() {
        button = GetComponentInParent<DiageticButton>();    
    }

    public override void YouAreBeingPointedAt() {
        print("Options point notifier being pointed at ");
        button.notifyOnPress.SendMessage("NotifyButtonPointedAt", button);
    }
}
