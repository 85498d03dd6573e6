/*
 * Maps game and UI events to iOS haptic feedback. Subscribe ties each FeedbackEventCode to a fixed
 * feedback type. A ZalnoviaUIEventCode.HapticFeedback event carries its feedback type in its
 * parameter instead. Every handler ends in Feedback, which logs the type and triggers it on the
 * iOSHapticFeedback instance.
 */
using System;
using UnityEngine;

public class FeedbackManager : EventSubscriber
{
    protected override void Subscribe()
    {
        // Selections get SelectionChange, coin pickups a light impact and pipe explosions a heavy
        // one, while spending signals success, mascot triggers a warning and vehicle explosions a
        // failure.
        SubscribeTo(FeedbackEventCode.CurrencySpend, delegate () { Feedback(iOSHapticFeedback.iOSFeedbackType.Success);        });
        SubscribeTo(FeedbackEventCode.LevelSelect,   delegate () { Feedback(iOSHapticFeedback.iOSFeedbackType.SelectionChange); });
        SubscribeTo(FeedbackEventCode.VehicleSelect, delegate () { Feedback(iOSHapticFeedback.iOSFeedbackType.SelectionChange); });
        SubscribeTo(FeedbackEventCode.MascotTrigger, delegate () { Feedback(iOSHapticFeedback.iOSFeedbackType.Warning);         });
        SubscribeTo(FeedbackEventCode.VehicleExplode,delegate () { Feedback(iOSHapticFeedback.iOSFeedbackType.Failure);         });
        SubscribeTo(FeedbackEventCode.CoinPickup,    delegate () { Feedback(iOSHapticFeedback.iOSFeedbackType.ImpactLight);     });
        SubscribeTo(FeedbackEventCode.PipeExplode,   delegate () { Feedback(iOSHapticFeedback.iOSFeedbackType.ImpactHeavy);     });
        
        // I.e., for UI
        SubscribeTo(ZalnoviaUIEventCode.HapticFeedback, delegate (Enum evt, object param) { Feedback((iOSHapticFeedback.iOSFeedbackType)(int)param); });

        // Call base functionality last, to ensure that the above events are consumed
        base.Subscribe();
    }

    void Feedback(iOSHapticFeedback.iOSFeedbackType type)
    {
        Debug.Log("Feedback: triggering " + type);
        iOSHapticFeedback.Instance.Trigger(type);
    }
}
