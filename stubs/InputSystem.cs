// Stand-in for Unity's Input System: keys the host presses (Pulsar) read as pressed this frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, LeftArrow, RightArrow, UpArrow, DownArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, LeftShift, Escape
    }

    public class KeyControl
    {
        public bool isPressed;
        public bool wasPressedThisFrame;
    }

    public class Keyboard
    {
        /// <summary>El teclado que hay; null si no hay ninguno.</summary>
        public static Keyboard current = new Keyboard();
        readonly Dictionary<Key, KeyControl> _teclas = new Dictionary<Key, KeyControl>();

        public KeyControl this[Key tecla]
        {
            get
            {
                if (!_teclas.TryGetValue(tecla, out var c)) _teclas[tecla] = c = new KeyControl();
                return c;
            }
        }

        /// <summary>El anfitrión aprieta una tecla para el cuadro siguiente, o la suelta.</summary>
        public void Pulsar(Key tecla, bool abajo)
        {
            var c = this[tecla];
            c.wasPressedThisFrame = abajo && !c.isPressed;
            c.isPressed = abajo;
        }

        /// <summary>Al acabar un cuadro nada cuenta ya como recién pulsado.</summary>
        public void FinDeCuadro()
        {
            foreach (var c in _teclas.Values) c.wasPressedThisFrame = false;
        }
    }
}
