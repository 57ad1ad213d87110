using System;
using System.Collections.Generic;
using UnityEngine;

namespace TacticsFootball.Game
{
    // Ordered stack of open modals. Only the top modal receives Cancel;
    // popping a modal restores the control that had focus when it opened.
    public static class UiModalStack
    {
        private readonly struct Scope
        {
            public readonly GameObject Root;
            public readonly Action OnCancel;
            public readonly GameObject ReturnFocus;

            public Scope(GameObject root, Action onCancel, GameObject returnFocus)
            { Root = root; OnCancel = onCancel; ReturnFocus = returnFocus; }
        }

        private static readonly List<Scope> Scopes = new List<Scope>();

        public static event Action Changed;

        // Root of the topmost active modal; stale scopes are pruned on the way.
        public static GameObject TopRoot
        {
            get
            {
                for (int i = Scopes.Count - 1; i >= 0; i--)
                {
                    Scope scope = Scopes[i];
                    // A modal counts only while its root exists and is active in the hierarchy.
                    // Anything above it is dropped, and Changed fires once per dropped scope, so
                    // listeners can run during a read of this property.
                    if (scope.Root != null && scope.Root.activeInHierarchy) return scope.Root;
                    Scopes.RemoveAt(i);
                    Changed?.Invoke();
                }
                return null;
            }
        }

        public static void Push(GameObject root, Action onCancel)
        {
            if (root == null) return;
            // Already on the stack.
            for (int i = 0; i < Scopes.Count; i++)
                if (Scopes[i].Root == root) return;
            // Focus is captured now, so Pop returns to the control that was focused when this
            // modal opened.
            Scopes.Add(new Scope(root, onCancel, UiFocus.Current));
            Changed?.Invoke();
        }

        public static void Pop(GameObject root)
        {
            for (int i = Scopes.Count - 1; i >= 0; i--)
            {
                if (Scopes[i].Root != root) continue;
                GameObject returnFocus = Scopes[i].ReturnFocus;
                // Removed before Changed fires, so listeners see the new stack. Focus is restored
                // afterwards, and only while a gamepad is active.
                Scopes.RemoveAt(i);
                Changed?.Invoke();
                if (InputDeviceTracker.GamepadActive && UiFocus.IsUsable(returnFocus))
                    UiFocus.Focus(returnFocus);
                return;
            }
        }

        // Invokes the cancel action of the top active modal only.
        public static bool Cancel()
        {
            for (int i = Scopes.Count - 1; i >= 0; i--)
            {
                Scope scope = Scopes[i];
                if (scope.Root == null || !scope.Root.activeInHierarchy)
                {
                    Scopes.RemoveAt(i); // prune stale scope
                    continue;
                }
                // Returns true even when OnCancel is null, because a live modal still takes the
                // cancel.
                scope.OnCancel?.Invoke();
                return true;
            }
            return false;
        }

        public static void Clear()
        {
            if (Scopes.Count == 0) return;
            // No focus is restored here, unlike Pop.
            Scopes.Clear();
            Changed?.Invoke();
        }
    }
}
