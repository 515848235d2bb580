// Stand-in for the Unity engine's player loop, run by the host: messages, Invoke timers, 2D physics, Destroy and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal class Invocation
        {
            public MonoBehaviour target;
            public string method;
            public float remaining;
        }

        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<BoxCollider2D> colliders = new List<BoxCollider2D>();
        internal static List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        internal static List<Invocation> invokes = new List<Invocation>();
        internal static List<Object> destroyQueue = new List<Object>();
        static HashSet<(BoxCollider2D, BoxCollider2D)> contacts = new HashSet<(BoxCollider2D, BoxCollider2D)>();
        static Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>
        /// Runs one frame of the given length: Update (each behaviour's Start just before its first Update), Invoke timers,
        /// 2D physics, then the frame's Destroys.
        /// </summary>
        public static void RunFrame(float seconds)
        {
            Time.deltaTime = seconds * Time.timeScale;
            Time.timeSinceLevelLoad += Time.deltaTime;
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (Runs(b) && !b.started)
                {
                    b.started = true;
                    Call(b, "Start");
                }
                if (Runs(b))
                {
                    // Only Start and Update are called here; Unity also calls FixedUpdate and
                    // LateUpdate every frame, which this stub never does.
                    Call(b, "Update");
                }
            }
            foreach (Invocation i in invokes.ToArray())
            {
                if (i.target.destroyed)
                {
                    invokes.Remove(i);
                    continue;
                }
                i.remaining -= Time.deltaTime;
                if (i.remaining <= 0.0001f && invokes.Remove(i))
                {
                    Call(i.target, i.method);
                }
            }
            // Physics steps once per frame, after Update, with the frame's scaled deltaTime. Unity
            // steps 2D physics on its fixed timestep, ahead of Update.
            StepPhysics();
            ProcessDestroys();
            Input.EndFrame();
        }

        static bool Runs(MonoBehaviour b)
        {
            return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Destroys every object at once and returns the engine to its starting state.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in GameObject.all)
            {
                go.destroyed = true;
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                }
            }
            GameObject.all.Clear();
            behaviours.Clear();
            colliders.Clear();
            bodies.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            contacts.Clear();
            Time.deltaTime = 0;
            Time.timeScale = 1;
            Time.timeSinceLevelLoad = 0;
            Input.EndFrame();
            Resources.Reset();
            PlayerPrefs.Reset();
            Debug.messages.Clear();
            Random.InitState(Environment.TickCount);
            Screen.width = 1920;
            Screen.height = 1080;
            Application.systemLanguage = SystemLanguage.English;
        }

        internal static void Register(Component c)
        {
            if (c is MonoBehaviour)
            {
                behaviours.Add((MonoBehaviour)c);
            }
            if (c is BoxCollider2D)
            {
                colliders.Add((BoxCollider2D)c);
            }
            if (c is Rigidbody2D)
            {
                bodies.Add((Rigidbody2D)c);
            }
        }

        /// <summary>
        /// Calls the method of that name (any access level) on target; an exception inside is logged and swallowed.
        /// Returns false where the target has no such method.
        /// </summary>
        internal static bool Call(object target, string methodName, params object[] args)
        {
            MethodInfo m = FindMethod(target.GetType(), methodName, args.Length);
            if (m == null)
            {
                return false;
            }
            try
            {
                m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException.GetType().Name + ": " + e.InnerException.Message + " in " + target.GetType().Name + "." + methodName + "\n" + e.InnerException.StackTrace);
            }
            return true;
        }

        static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            MethodInfo found;
            if (methods.TryGetValue((type, name, argCount), out found))
            {
                return found;
            }
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == argCount)
                    {
                        found = m;
                        break;
                    }
                }
            }
            methods[(type, name, argCount)] = found;
            return found;
        }

        internal static void Wake(MonoBehaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            if (b.enabled && b.gameObject.activeInHierarchy)
            {
                Call(b, "OnEnable");
            }
        }

        /// <summary>
        /// Sends Awake and OnEnable to an object, and its children, that has just become active in the hierarchy.
        /// </summary>
        internal static void RefreshActive(GameObject go)
        {
            bool now = go.activeInHierarchy;
            if (now == go.notifiedActive)
            {
                return;
            }
            go.notifiedActive = now;
            // Only activation is announced. When an object becomes inactive, Unity sends
            // OnDisable, but this stub calls nothing when now is false.
            if (now)
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour && !c.destroyed && go.activeInHierarchy)
                    {
                        Wake((MonoBehaviour)c);
                    }
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                RefreshActive(child.gameObject);
            }
        }

        /// <summary>
        /// As the engine's serializer does, a script's public list or array field is never null.
        /// </summary>
        internal static void FillSerializedLists(Component c)
        {
            if (IsEngineType(c.GetType()))
            {
                return;
            }
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.GetValue(c) == null && (f.Attributes & FieldAttributes.NotSerialized) == 0)
                {
                    if (f.FieldType.IsArray)
                    {
                        f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                    }
                    else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        f.SetValue(c, Activator.CreateInstance(f.FieldType));
                    }
                }
            }
        }

        static bool IsEngineType(Type t)
        {
            return t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
        }

        /// <summary>
        /// Copies the whole hierarchy of the original; references into it point at the copy.
        /// </summary>
        internal static Object Clone(Object original)
        {
            GameObject source = original is GameObject ? (GameObject)original : ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, null, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component)
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            copy.name = source.name + "(Clone)";
            RefreshActive(copy);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, source.transform is RectTransform);
            copy.tag = source.tag;
            copy.layer = source.layer;
            if (!source.activeSelf)
            {
                copy.SetActive(false);
            }
            map[source] = copy;
            map[source.transform] = copy.transform;
            if (parent != null)
            {
                copy.transform.parentTransform = parent;
                parent.children.Add(copy.transform);
            }
            foreach (Component c in source.components)
            {
                if (!(c is Transform) && !c.destroyed)
                {
                    Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.Attach(cc);
                    map[c] = cc;
                }
            }
            foreach (Transform child in source.transform.children)
            {
                CloneTree(child.gameObject, copy.transform, map);
            }
            return copy;
        }

        static void CopyFields(Object source, Object target, Dictionary<Object, Object> map)
        {
            bool engine = IsEngineType(source.GetType());
            for (Type t = source.GetType(); t != typeof(Object); t = t.BaseType)
            {
                BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly;
                if (IsEngineType(t))
                {
                    flags |= BindingFlags.NonPublic;
                }
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    // Of a script's own fields, only the public ones are copied. Unity's
                    // Instantiate also copies private fields marked SerializeField.
                    if ((f.Attributes & FieldAttributes.NotSerialized) == 0 && (engine || f.IsPublic || t == typeof(Behaviour)))
                    {
                        f.SetValue(target, Remap(f.GetValue(source), map));
                    }
                }
            }
            FillSerializedLists((Component)target);
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            Object o = value as Object;
            if (!ReferenceEquals(o, null))
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Array array = value as Array;
            if (array != null)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(Remap(copy.GetValue(i), map), i);
                }
                return copy;
            }
            IList list = value as IList;
            if (list != null && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(Remap(item, map));
                }
                return copy;
            }
            // Any other value, such as an instance of a plain serializable class or a Dictionary,
            // is shared by reference with the original. Unity gives the clone its own copy of a
            // serializable class and does not carry a Dictionary over.
            return value;
        }

        static void ProcessDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                Object o = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                if (o.destroyed)
                {
                    continue;
                }
                if (o is GameObject)
                {
                    GameObject go = (GameObject)o;
                    Transform parent = go.transform.parent;
                    if (parent != null)
                    {
                        parent.children.Remove(go.transform);
                    }
                    DestroyTree(go);
                }
                else if (o is Component && !(o is Transform))
                {
                    DestroyComponent((Component)o);
                    ((Component)o).gameObject.components.Remove((Component)o);
                }
            }
            behaviours.RemoveAll(b => b.destroyed);
            colliders.RemoveAll(c => c.destroyed);
            bodies.RemoveAll(b => b.destroyed);
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.components)
            {
                DestroyComponent(c);
            }
            go.destroyed = true;
            GameObject.all.Remove(go);
            foreach (Transform child in go.transform.children)
            {
                DestroyTree(child.gameObject);
            }
        }

        static void DestroyComponent(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null && b.awoken)
            {
                // Unity sends OnDisable to an enabled behaviour before OnDestroy; here only
                // OnDestroy is called.
                Call(b, "OnDestroy");
            }
            c.destroyed = true;
        }

        struct Box
        {
            public float minX, maxX, minY, maxY;
        }

        /// <summary>
        /// Only position and lossyScale are used, so the box stays axis-aligned. In Unity, a
        /// BoxCollider2D turns with a rotated transform.
        /// </summary>
        static Box BoxOf(BoxCollider2D c)
        {
            Vector3 p = c.transform.position;
            Vector3 s = c.transform.lossyScale;
            float w = Mathf.Abs(c.size.x * s.x) / 2;
            float h = Mathf.Abs(c.size.y * s.y) / 2;
            return new Box { minX = p.x - w, maxX = p.x + w, minY = p.y - h, maxY = p.y + h };
        }

        /// <summary>
        /// Moves the bodies that are not kinematic, then reports each pair of colliders that begins to overlap.
        /// </summary>
        static void StepPhysics()
        {
            foreach (Rigidbody2D body in bodies.ToArray())
            {
                // Kinematic bodies don't move here, while in Unity a kinematic Rigidbody2D still
                // moves by its velocity. No gravity or collision response is applied to the other
                // bodies either.
                if (!body.destroyed && !body.isKinematic && body.gameObject.activeInHierarchy)
                {
                    body.transform.position = body.transform.position + (Vector3)(body.velocity * Time.deltaTime);
                }
            }
            // Every overlapping pair of colliders is reported, even when neither object has a
            // Rigidbody2D. Unity requires one before it sends trigger or collision messages.
            List<BoxCollider2D> live = colliders.FindAll(c => !c.destroyed && c.enabled && c.gameObject.activeInHierarchy);
            Box[] boxes = live.ConvertAll(BoxOf).ToArray();
            HashSet<(BoxCollider2D, BoxCollider2D)> now = new HashSet<(BoxCollider2D, BoxCollider2D)>();
            List<(BoxCollider2D, BoxCollider2D, Vector2)> began = new List<(BoxCollider2D, BoxCollider2D, Vector2)>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Box a = boxes[i];
                    Box b = boxes[j];
                    float left = Mathf.Max(a.minX, b.minX);
                    float right = Mathf.Min(a.maxX, b.maxX);
                    float bottom = Mathf.Max(a.minY, b.minY);
                    float top = Mathf.Min(a.maxY, b.maxY);
                    if (left < right && bottom < top)
                    {
                        now.Add((live[i], live[j]));
                        if (!contacts.Contains((live[i], live[j])))
                        {
                            // The point is the centre of the overlap rectangle. For boxes spanning
                            // x 0 to 2 and 1 to 3, each with y 0 to 2, it is (1.5, 1). Unity
                            // reports the actual contact points instead.
                            began.Add((live[i], live[j], new Vector2((left + right) / 2, (bottom + top) / 2)));
                        }
                    }
                }
            }
            // Pairs that stop overlapping simply drop out of the set, so the Exit and Stay
            // messages that Unity sends are never raised.
            contacts = now;
            foreach ((BoxCollider2D a, BoxCollider2D b, Vector2 point) in began)
            {
                if (a.isTrigger || b.isTrigger)
                {
                    a.gameObject.SendMessage("OnTriggerEnter2D", b, SendMessageOptions.DontRequireReceiver);
                    b.gameObject.SendMessage("OnTriggerEnter2D", a, SendMessageOptions.DontRequireReceiver);
                }
                else
                {
                    a.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D(b, point), SendMessageOptions.DontRequireReceiver);
                    b.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D(a, point), SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }
}
