/*
 * Serializable UnityEvent whose listeners receive a GameObject argument.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
    public class CallerUnityEvent:UnityEvent<GameObject>
    {
    }
