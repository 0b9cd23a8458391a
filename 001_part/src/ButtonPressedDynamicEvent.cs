/*
 * Serializable UnityEvent whose listeners receive the pressed ButtonController.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class ButtonPressedDynamicEvent : UnityEvent<ButtonController> {
}
