/*
 * Turns a Unity AnimationEvent into an event ID, taking the id of an attached AnimationEventAsset
 * first, or else the string parameter of an event whose function is named Event.
 */
using UnityEngine;

namespace Garrato.Animation
{
    public class SmartAnimationEvent
    {
        public string eventID;
        public AnimationEvent animEvent;
        
        //checks for AnimationEventAsset, then for string parameter
        public static SmartAnimationEvent BuildSmartEvent(AnimationEvent animEvent)
        {
            SmartAnimationEvent smartEvent = new SmartAnimationEvent();
            smartEvent.animEvent = animEvent;
            if (animEvent.objectReferenceParameter is AnimationEventAsset eventAsset)
            {
                smartEvent.eventID = eventAsset.id;
            }else if (animEvent.functionName == "Event" && !string.IsNullOrEmpty(animEvent.stringParameter))
            {
                smartEvent.eventID = animEvent.stringParameter;
            }

            // If neither source applies, eventID stays null.
            return smartEvent;

        }
    }
}
