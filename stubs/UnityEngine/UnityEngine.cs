// Stand-in for the Unity engine, which these machines lack: only the members that the game's scripts call,
// and the host's part that Unity plays (calling Start, running a frame of coroutines) for the example and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        class Routine
        {
            public MonoBehaviour owner;
            public string name;
            public IEnumerator steps;
            public object waitingOn;
            public DateTime until;
        }

        static readonly List<Routine> routines = new List<Routine>();
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Returns nothing here, unlike Unity, whose StartCoroutine returns a Coroutine handle.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Begin(new Routine { owner = this, steps = routine });
        }

        public void StartCoroutine(string methodName)
        {
            Begin(new Routine { owner = this, name = methodName, steps = (IEnumerator)GetType().GetMethod(methodName, AnyInstance).Invoke(this, null) });
        }

        public void StopCoroutine(string methodName)
        {
            routines.RemoveAll(r => r.owner == this && r.name == methodName);
        }

        public void StopAllCoroutines()
        {
            routines.RemoveAll(r => r.owner == this);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }

        // Host side: Unity calls a behaviour's Start, private or not, before its first frame.
        public static void CallStart(MonoBehaviour behaviour)
        {
            behaviour.GetType().GetMethod("Start", AnyInstance)?.Invoke(behaviour, null);
        }

        // Host side: one frame, in which each coroutine whose wait is over takes its next step.
        public static void RunFrame()
        {
            foreach (Routine routine in routines.ToArray())
            {
                bool ready = routine.waitingOn is WWW www ? www.isDone : DateTime.Now >= routine.until;
                if (ready && routines.Contains(routine))
                {
                    Step(routine);
                }
            }
        }

        // Host side: whether a coroutine still waits on a WWW, done or not, to take its next step.
        public static bool WaitingOnWWW
        {
            get { return routines.Exists(r => r.waitingOn is WWW); }
        }

        static void Begin(Routine routine)
        {
            routines.Add(routine);
            Step(routine);
        }

        static void Step(Routine routine)
        {
            bool more;
            try
            {
                more = routine.steps.MoveNext();
            }
            catch (Exception e)
            {
                Debug.Log(e);
                more = false;
            }
            if (!more)
            {
                routines.Remove(routine);
                return;
            }
            routine.waitingOn = routine.steps.Current;
            WaitForSeconds wait = routine.waitingOn as WaitForSeconds;
            // Waits are timed on the wall clock here, unlike Unity, which measures WaitForSeconds
            // in scaled game time.
            routine.until = wait == null ? DateTime.MinValue : DateTime.Now.AddSeconds(wait.seconds);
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

    public class GameObject
    {
        public bool activeSelf { get; private set; } = true;

        public GameObject gameObject
        {
            get { return this; }
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    // Kept in memory for the life of the process.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0)
        {
            return prefs.TryGetValue(key, out object value) && value is int number ? number : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return prefs.TryGetValue(key, out object value) && value is string text ? text : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            prefs[key] = value;
        }

        public static void SetString(string key, string value)
        {
            prefs[key] = value;
        }

        public static bool HasKey(string key)
        {
            return prefs.ContainsKey(key);
        }

        /// <summary>
        /// Does nothing here, unlike Unity, which writes the prefs to disk.
        /// </summary>
        public static void Save()
        {
        }

        // Host side: the tests start each from empty prefs.
        public static void DeleteAll()
        {
            prefs.Clear();
        }
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }
    }

    // Real HTTP through HttpClient, so that HttpClient.DefaultProxy applies.
    public class WWW
    {
        static HttpClient client;
        readonly Task loading;

        public string text { get; private set; } = string.Empty;
        public string error { get; private set; }

        public bool isDone
        {
            get { return loading.IsCompleted; }
        }

        public WWW(string url, WWWForm form = null)
        {
            client = client ?? new HttpClient();
            loading = Load(url, form);
        }

        async Task Load(string url, WWWForm form)
        {
            try
            {
                using (HttpResponseMessage response = form == null ? await client.GetAsync(url) : await client.PostAsync(url, new FormUrlEncodedContent(form.fields)))
                {
                    text = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }
    }

    // Only for `using Random = UnityEngine.Random;`; the scripts call none of its members.
    public static class Random
    {
    }
}

namespace UnityEngine.Networking
{
    // Only for `using UnityEngine.Networking;`; the scripts call none of its members.
    static class Namespace
    {
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent<T0>
    {
        Action<T0> calls;

        public void AddListener(Action<T0> call)
        {
            calls += call;
        }

        public void Invoke(T0 arg0)
        {
            calls?.Invoke(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public class InputField
    {
        public class SubmitEvent : Events.UnityEvent<string>
        {
        }

        public string text { get; set; } = string.Empty;
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
    }

    public class Text
    {
        public string text { get; set; } = string.Empty;
        public int fontSize { get; set; }
    }

    public class Button
    {
        public bool interactable { get; set; } = true;
    }
}
