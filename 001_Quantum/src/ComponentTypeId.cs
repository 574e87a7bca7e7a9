/*
 * Registers component types once per process, giving each a dense integer id from 1 upward, since
 * slot 0 is a placeholder. Each type's id, size, flags and callbacks go into two places: the
 * generic static class `ComponentTypeId<T>`, and parallel lists that are turned into public arrays
 * indexed by id. `Setup` registers the built-in components, then runs the caller's action so more
 * types can be added through `Add`, then publishes the arrays. Other threads wait for that
 * publication before returning. `Add` works only while `Setup` is running, because the lists exist
 * only then.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Quantum {
  public static partial class ComponentTypeId {
    /// <summary>
    /// `_initAcquired` is set before registration starts, and `_initFinished` only after the arrays
    /// are published. Callers that lose the race spin on `_initFinished`.
    /// </summary>
    private static Boolean               _initAcquired;
    private static Boolean               _initFinished;
    private static List<Type>            _typeList;
    private static List<Int32>           _sizeList;
    private static List<ComponentCallbacks> _callbacksList;
    private static List<ComponentFlags>     _flagsList;
    /// <summary>
    /// Maps a registered type to its id. It is kept after `Setup`, so `GetComponentIndex` keeps
    /// working. The string map is keyed by `Type.Name` without namespace, so two types with the
    /// same short name make `Dictionary.Add` throw.
    /// </summary>
    private static Dictionary<Type, Int32> _reverseLookup;
    private static Dictionary<String, Int32> _reverseStringLookup;
    /// <summary>
    /// Public arrays indexed by component id, with element 0 holding the placeholder. They stay
    /// null until `Setup` publishes them.
    /// </summary>
    public static Type[]                 Type;
    public static Int32[]                Size;
    public static ComponentFlags[]          Flags;
    public static ComponentCallbacks[]      Callbacks;

    public static int GetComponentIndex(Type type) {
      if (_reverseLookup.TryGetValue(type, out var res)) {
        return res;
      }
      // Throws instead of returning 0, so an unregistered type is never mistaken for the
      // placeholder slot.
      throw new InvalidOperationException("Type not registered: " + type.FullName);
    }

    public static int GetComponentSize(int index) {
      // Id 0 is the placeholder with size -1, so only positive ids are valid here.
      Assert.Check(index > 0);
      return Size[index];
    }

    public static Type GetComponentType(int index) {
      Assert.Check(index > 0);
      return Type[index];
    }

    public static unsafe void Setup(Action action) {
      // Fast path without the lock. If another thread has already started setup, wait for it to
      // finish instead of registering again.
      if (Volatile.Read(ref _initAcquired)) {
        // wait until finished
        while (!Volatile.Read(ref _initFinished)) { }
        return;
      }

      lock (typeof(Lock)) {
        // Checked again under the lock, because another thread may have taken it first. The lock
        // is reentrant, so a call to `Setup` from inside `action` on the same thread reaches this
        // spin before `_initFinished` is set.
        if (Volatile.Read(ref _initAcquired)) {
          // wait until finished
          while (!Volatile.Read(ref _initFinished)) { }
          return;
        }

        Volatile.Write(ref _initAcquired, true);

        _typeList          = new List<Type>();
        // The placeholder entries at index 0 make the first real component get id 1, which leaves
        // 0 meaning "unassigned" in `ComponentTypeId<T>`.
        _typeList.Add(null);
        _sizeList          = new List<Int32>();
        _sizeList.Add(-1);

        _flagsList         = new List<ComponentFlags>();
        _flagsList.Add(ComponentFlags.None);

        _callbacksList     = new List<ComponentCallbacks>();
        _callbacksList.Add(new ComponentCallbacks() { Serialize = (v, s) => {
          throw new NotImplementedException();
        }});

        _reverseLookup           = new Dictionary<Type, int>();
        _reverseStringLookup     = new Dictionary<String, Int32>();

        // Call order sets the ids. `Transform2D` gets 1, `Transform3D` gets 2, and so on through
        // `MapEntityLink` at 19, so reordering these lines renumbers every component.
        Add<Transform2D>(new ComponentCallbacks(Transform2D.Serialize), ComponentFlags.None);
        Add<Transform3D>(new ComponentCallbacks(Transform3D.Serialize), ComponentFlags.None);
        Add<Transform2DVertical>(new ComponentCallbacks(Transform2DVertical.Serialize), ComponentFlags.None);

        Add<PhysicsCollider2D>(new ComponentCallbacks(PhysicsCollider2D.Serialize, PhysicsCollider2D.OnAdded, PhysicsCollider2D.OnRemoved), ComponentFlags.None);
        Add<PhysicsBody2D>(new ComponentCallbacks(PhysicsBody2D.Serialize, PhysicsBody2D.OnAdded, PhysicsBody2D.OnRemoved), ComponentFlags.None);
        Add<PhysicsCollider3D>(new ComponentCallbacks(PhysicsCollider3D.Serialize, PhysicsCollider3D.OnAdded, PhysicsCollider3D.OnRemoved), ComponentFlags.None);
        Add<PhysicsBody3D>(new ComponentCallbacks(PhysicsBody3D.Serialize, PhysicsBody3D.OnAdded, PhysicsBody3D.OnRemoved), ComponentFlags.None);
        Add<PhysicsJoints2D>(new ComponentCallbacks(PhysicsJoints2D.Serialize, PhysicsJoints2D.OnAdded, PhysicsJoints2D.OnRemoved), ComponentFlags.None);
        Add<PhysicsJoints3D>(new ComponentCallbacks(PhysicsJoints3D.Serialize, PhysicsJoints3D.OnAdded, PhysicsJoints3D.OnRemoved), ComponentFlags.None);
        Add<PhysicsCallbacks2D>(new ComponentCallbacks(PhysicsCallbacks2D.Serialize, PhysicsCallbacks2D.OnAdded, PhysicsCallbacks2D.OnRemoved), ComponentFlags.None);
        Add<PhysicsCallbacks3D>(new ComponentCallbacks(PhysicsCallbacks3D.Serialize, PhysicsCallbacks3D.OnAdded, PhysicsCallbacks3D.OnRemoved), ComponentFlags.None);

        Add<CharacterController2D>(new ComponentCallbacks(CharacterController2D.Serialize), ComponentFlags.None);
        Add<CharacterController3D>(new ComponentCallbacks(CharacterController3D.Serialize), ComponentFlags.None);

        Add<NavMeshPathfinder>(new ComponentCallbacks(NavMeshPathfinder.Serialize, NavMeshPathfinder.OnAdded, NavMeshPathfinder.OnRemoved), ComponentFlags.None);
        Add<NavMeshSteeringAgent>(new ComponentCallbacks(NavMeshSteeringAgent.Serialize, NavMeshSteeringAgent.OnAdded, NavMeshSteeringAgent.OnRemoved), ComponentFlags.None);
        Add<NavMeshAvoidanceAgent>(new ComponentCallbacks(NavMeshAvoidanceAgent.Serialize, NavMeshAvoidanceAgent.OnAdded, NavMeshAvoidanceAgent.OnRemoved), ComponentFlags.None);
        Add<NavMeshAvoidanceObstacle>(new ComponentCallbacks(NavMeshAvoidanceObstacle.Serialize, NavMeshAvoidanceObstacle.OnAdded, NavMeshAvoidanceObstacle.OnRemoved), ComponentFlags.None);

        Add<View>(new ComponentCallbacks(View.Serialize), ComponentFlags.None);
        Add<MapEntityLink>(new ComponentCallbacks(MapEntityLink.Serialize), ComponentFlags.None);

        // Types added by the caller come after the 19 built-ins, so the first one gets id 20.
        action();
        
        Type       = _typeList.ToArray();
        Size       = _sizeList.ToArray();
        Flags      = _flagsList.ToArray();
        Callbacks  = _callbacksList.ToArray();

        // Once these lists are null, `Add` fails at `_typeList.Count`, which is why registration
        // is possible only inside `action`.
        _typeList          = null;
        _sizeList          = null;
        _callbacksList     = null;

        // Written last with a volatile write, so a thread that sees `_initFinished` true also sees
        // the arrays published above.
        Volatile.Write(ref _initFinished, true);
      }
    }

    public static void Add<T>(ComponentSerializeDelegate serialize, ComponentChangedDelegate onAdded, ComponentChangedDelegate onRemoved, ComponentFlags flags = ComponentFlags.None) where T : unmanaged, IComponent {
      Add<T>(new ComponentCallbacks(serialize, onAdded, onRemoved), flags);
    }

    public static unsafe void Add<T>(ComponentCallbacks callbacks, ComponentFlags flags = ComponentFlags.None) where T : unmanaged, IComponent {

      Assert.Check(_typeList.Count < ComponentSet.MAX_COMPONENTS, "Reached max Components count of {0}", ComponentSet.MAX_COMPONENTS);

      // The id is the current list count, taken before the append. The set-once asserts in
      // `ComponentTypeId<T>` and `Dictionary.Add` both reject registering the same `T` twice.
      ComponentTypeId<T>.Id = _typeList.Count;
      ComponentTypeId<T>.Size = sizeof(T);
      ComponentTypeId<T>.Flags = flags;
      ComponentTypeId<T>.Callbacks = callbacks;

      _reverseLookup.Add(typeof(T), _typeList.Count);
      _reverseStringLookup.Add(typeof(T).Name, _typeList.Count);
      _typeList.Add(typeof(T));
      _sizeList.Add(ComponentTypeId<T>.Size);
      _callbacksList.Add(callbacks);
      _flagsList.Add(flags);
    }
  }

  /// <summary>
  /// Per-type static cache filled by `ComponentTypeId.Add`. The getters assert that registration
  /// has happened.
  /// </summary>
  public static class ComponentTypeId<T> where T : unmanaged, IComponent {
    private static Int32 _id;
    private static Int32 _size;
    private static ComponentCallbacks _callbacks;
    private static ComponentFlags _flags;

    public static Int32 Id {
      get {
        // 0 means `T` has not been registered yet.
        Assert.Check(_id > 0);
        return _id;
      }
      set {
        Assert.Check(_id == 0);
        _id = value;
      }
    }

    public static Int32 Size {
      get {
        Assert.Check(_size > 0);
        return _size;
      }
      set {
        Assert.Check(_size == 0);
        _size = value;
      }
    }

    public static ComponentFlags Flags {
      set {
        // Only `None` counts as unset here, so setting `None` twice passes this check.
        Assert.Check(_flags == ComponentFlags.None);
        _flags = value;
      }
    }

    public static ComponentCallbacks Callbacks {
      set {
        // The callbacks count as unset while `Serialize` is null.
        Assert.Check(_callbacks.Serialize == null);
        _callbacks = value;
      }
    }
  }

  /// <summary>
  /// `Deconstruct` lets callers write `var (entity, component) = pair`.
  /// </summary>
  public struct EntityComponentPair<T> where T : unmanaged, IComponent {
    public EntityRef Entity;
    public T Component;

    public void Deconstruct(out EntityRef entity, out T component) {
      entity = Entity;
      component = Component;
    }
  }
}
