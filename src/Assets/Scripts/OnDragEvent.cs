/*
 * Subclasses EventTrigger without adding any members or behaviour.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class OnDragEvent : EventTrigger
{
    
}
