// Stand-in for the Unity engine, which cannot run here: the members that the scripts call, and a
// plain player loop that plays a scene of behaviours frame by frame on a fixed 1/60 s clock.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;
    }

    public class Transform
    {
        public Vector3 eulerAngles;

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            eulerAngles.x += xAngle;
            eulerAngles.y += yAngle;
            eulerAngles.z += zAngle;
        }
    }

    public enum KeyCode
    {
        Escape = 27,
    }

    public static class Input
    {
        internal static KeyCode[] pressed = new KeyCode[0];

        public static bool GetKeyDown(KeyCode key)
        {
            return Array.IndexOf(pressed, key) >= 0;
        }
    }

    public static class Application
    {
        public static void Quit()
        {
            Player.quitting = true;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class Coroutine
    {
        readonly IEnumerator routine;
        object waitingOn;
        float resumeAt;
        internal bool finished;

        internal Coroutine(IEnumerator routine)
        {
            this.routine = routine;
        }

        // Runs the routine up to its next yield and notes what it waits for.
        internal void Step()
        {
            finished = !routine.MoveNext();
            waitingOn = finished ? null : routine.Current;
            if (waitingOn is WaitForSeconds wait)
                resumeAt = Player.time + wait.seconds;
        }

        internal bool Ready()
        {
            if (waitingOn is WaitForSeconds)
                return Player.time >= resumeAt;
            if (waitingOn is Coroutine other)
                return other.finished;
            return true;
        }
    }

    public class MonoBehaviour
    {
        public Transform transform { get; } = new Transform();

        // As in Unity, the routine runs at once up to its first yield.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(routine);
            Player.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }
    }

    // Sends a scene's behaviours their messages, as the Unity player does.
    public static class Player
    {
        const float FrameTime = 1f / 60f;
        internal static float time;
        internal static bool quitting;
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        static MonoBehaviour[] scene = new MonoBehaviour[0];

        public static void Load(params MonoBehaviour[] behaviours)
        {
            scene = behaviours;
            time = 0f;
            quitting = false;
            coroutines.Clear();
            Send("Awake");
            Send("Start");
        }

        // Plays one frame with the given keys pressed; false once play has ended.
        public static bool Frame(params KeyCode[] keys)
        {
            time += FrameTime;
            Input.pressed = keys;
            Send("Update");
            foreach (Coroutine coroutine in coroutines.ToArray())
                if (coroutine.Ready())
                    coroutine.Step();
            coroutines.RemoveAll(coroutine => coroutine.finished);
            return !quitting;
        }

        public static void Unload()
        {
            Send("OnDestroy");
            scene = new MonoBehaviour[0];
            coroutines.Clear();
        }

        // Plays the scene in real time, with keys from the console, until Application.Quit.
        public static void Run(params MonoBehaviour[] behaviours)
        {
            Load(behaviours);
            bool playing = true;
            while (playing)
            {
                List<KeyCode> keys = new List<KeyCode>();
                while (!Console.IsInputRedirected && Console.KeyAvailable)
                    keys.Add((KeyCode)Console.ReadKey(true).Key);
                playing = Frame(keys.ToArray());
                Thread.Sleep(TimeSpan.FromSeconds(FrameTime));
            }
            Unload();
        }

        static void Send(string message)
        {
            foreach (MonoBehaviour behaviour in scene)
            {
                MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method != null && method.Invoke(behaviour, null) is IEnumerator routine)
                    behaviour.StartCoroutine(routine);
            }
        }
    }
}
