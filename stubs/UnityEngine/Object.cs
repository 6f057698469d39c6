// Stand-in for the Unity engine's Object, GameObject and Component: names, the "destroyed is null"
// comparison, Destroy, Instantiate (a copy of a GameObject with its components' fields), FindObject(s)OfType
// over live objects, active state, parent and children, and the component lookups.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
   public class Object
   {
      [NonSerialized] internal bool destroyed;
      [NonSerialized] private string objectName;

      public virtual string name { get => objectName; set => objectName = value; }

      private static bool IsNull(Object o) => o is null || o.destroyed;

      public static implicit operator bool(Object o) => !IsNull(o);

      public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);

      public static bool operator !=(Object a, Object b) => !(a == b);

      public override bool Equals(object other) => other is Object o ? this == o : other is null && IsNull(this);

      public override int GetHashCode() => base.GetHashCode();

      public override string ToString() => name + " (" + GetType().FullName + ")";

      /// <summary>Destroys at the end of the frame (at once when no frame runs).</summary>
      public static void Destroy(Object obj) => EngineHost.Destroy(obj);

      public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

      /// <summary>Objects on active GameObjects, in creation order.</summary>
      public static T[] FindObjectsOfType<T>() where T : Object
      {
         IEnumerable<GameObject> active = EngineHost.Objects.Where(go => go.activeInHierarchy);
         if (typeof(GameObject).IsAssignableFrom(typeof(T))) return active.OfType<T>().ToArray();
         return active.SelectMany(go => go.components).Where(c => !c.destroyed).OfType<T>().ToArray();
      }

      public static T Instantiate<T>(T original) where T : Object => (T)Clone(original);

      /// <summary>
      /// Copies the GameObject (of a component: its GameObject) with its children and components: each
      /// component gets the serialized fields of its original, references into the copied hierarchy
      /// pointing to the copies; then the copy gets Awake/OnEnable as a loaded object does.
      /// </summary>
      private static Object Clone(Object original)
      {
         // Only a GameObject or a Component can be copied here. Any other Object, such as a
         // Material, has no GameObject, so it gets this null-object ArgumentException, whereas
         // Unity's Instantiate copies such objects too.
         GameObject source = original as GameObject ?? (original as Component)?.gameObject;
         if (source == null) throw new ArgumentException("The Object you want to instantiate is null.");

         Dictionary<Object, Object> map = new Dictionary<Object, Object>();
         GameObject copy;
         EngineHost.Suspended++;
         try
         {
            copy = CopyTree(source, null, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
               if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
            }
         }
         finally
         {
            EngineHost.Suspended--;
         }

         List<GameObject> nodes = new List<GameObject>();
         copy.transform.Collect(nodes);
         foreach (GameObject go in nodes.Where(n => n.activeInHierarchy)) EngineHost.Activate(go);
         return map[original];
      }

      private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
      {
         GameObject copy = new GameObject(source.name);
         copy.activeSelfField = source.activeSelf;
         if (source.transform.GetType() != typeof(Transform)) copy.AddComponent(source.transform.GetType());
         copy.transform.localPosition = source.transform.localPosition;
         copy.transform.localRotation = source.transform.localRotation;
         if (source.transform is RectTransform rs && copy.transform is RectTransform rc)
         {
            rc.offsetMin = rs.offsetMin;
            rc.offsetMax = rs.offsetMax;
         }
         copy.transform.SetParent(parent, false);
         map[source] = copy;
         map[source.transform] = copy.transform;
         foreach (Component c in source.components.Where(c => !(c is Transform))) map[c] = copy.AddComponent(c.GetType());
         foreach (Transform child in source.transform.children.ToArray()) CopyTree(child.gameObject, copy.transform, map);
         return copy;
      }

      private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
      {
         for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
         {
            bool engineType = t.Assembly == typeof(Object).Assembly;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
               if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute))) continue;
               if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
               f.SetValue(to, Remap(f.GetValue(from), map));
            }
         }
      }

      private static object Remap(object value, Dictionary<Object, Object> map)
      {
         switch (value)
         {
            case Object o when map.TryGetValue(o, out Object copy):
               return copy;
            case Array a when typeof(Object).IsAssignableFrom(a.GetType().GetElementType()):
               Array copyArray = (Array)a.Clone();
               for (int i = 0; i < a.Length; i++) copyArray.SetValue(Remap(a.GetValue(i), map), i);
               return copyArray;
            case Events.UnityEventBase e:
               return e.Copy();
            default:
               // Any other value is copied by reference. A List, an instance of a serializable
               // class or a Dictionary is therefore shared between the original and the copy, and
               // Object references inside a List are not remapped. Unity's Instantiate serializes
               // the fields instead: the copy gets its own lists and serializable values with
               // references remapped, and fields of types Unity cannot serialize are not copied.
               return value;
         }
      }
   }

   public sealed class GameObject : Object
   {
      internal readonly List<Component> components = new List<Component>();
      internal bool activeSelfField = true;

      public GameObject(string name)
      {
         this.name = name;
         transform = new Transform { go = this };
         components.Add(transform);
         EngineHost.Objects.Add(this);
         EngineHost.Roots.Add(transform);
      }

      public Transform transform { get; private set; }

      public bool activeSelf => activeSelfField;

      public bool activeInHierarchy => !destroyed && activeSelfField && (transform.parentT == null || transform.parentT.gameObject.activeInHierarchy);

      public void SetActive(bool value)
      {
         if (activeSelfField != value && !destroyed) EngineHost.Transition(this, () => activeSelfField = value);
      }

      /// <summary>The first active GameObject with this name.</summary>
      public static GameObject Find(string name) => EngineHost.Objects.FirstOrDefault(go => go.activeInHierarchy && go.name == name);

      public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

      /// <summary>On an active object the new component gets Awake and OnEnable at once.</summary>
      public Component AddComponent(Type type)
      {
         if (typeof(Transform).IsAssignableFrom(type)) return ReplaceTransform(type);

         Component c = (Component)Activator.CreateInstance(type, true);
         c.go = this;
         components.Add(c);
         if (c is Behaviour b)
         {
            EngineHost.Behaviours.Add(b);
            if (EngineHost.Suspended == 0 && activeInHierarchy) b.Wake();
         }
         return c;
      }

      private Transform ReplaceTransform(Type type)
      {
         if (type.IsInstanceOfType(transform)) return transform;
         Transform old = transform;
         Transform t = (Transform)Activator.CreateInstance(type, true);
         t.go = this;
         t.localPosition = old.localPosition;
         t.localRotation = old.localRotation;
         t.parentT = old.parentT;
         foreach (Transform child in old.children) child.parentT = t;
         t.children.AddRange(old.children);
         List<Transform> siblings = old.Siblings();
         siblings[siblings.IndexOf(old)] = t;
         components[0] = t;
         transform = t;
         old.destroyed = true;
         return t;
      }

      public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();

      public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
   }

   public class Component : Object
   {
      [NonSerialized] internal GameObject go;

      public GameObject gameObject => go;

      public Transform transform => go?.transform;

      public override string name { get => go?.name; set { if (go != null) go.name = value; } }

      public T GetComponent<T>() => go.GetComponent<T>();
   }
}
