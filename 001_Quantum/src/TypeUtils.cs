/*
 * Lists classes found by reflection, starting from the types that
 * QuantumUnityDB.GetAllQuantumClasses(true) returns. AllClasses and ConcreteClasses scan every
 * class in each assembly those types come from, and ConcreteClassesFromQuantumUnityDB yields the
 * returned types themselves. The GetAttributes methods pair scanned classes with their T
 * attribute. All are lazy iterators, so each enumeration repeats the lookup.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Photon.Deterministic;

namespace Quantum {
  public static class TypeUtils {
    public static IEnumerable<Type> AllClasses {
      get {
        HashSet<Assembly> allAssemblies = new HashSet<Assembly>();
        foreach (Type type in QuantumUnityDB.GetAllQuantumClasses(true)) {
          // Add returns false for an assembly already seen, so an assembly that holds several
          // Quantum types is scanned only once.
          if (allAssemblies.Add(type.Assembly)) {
            foreach (Type assemblyType in type.Assembly.GetTypes()) {
              if (assemblyType.IsClass) {
                yield return assemblyType;
              }
            }
          }
        }
      }
    }

    public static IEnumerable<Type> ConcreteClasses {
      get {
        HashSet<Assembly> allAssemblies = new HashSet<Assembly>();
        foreach (Type type in QuantumUnityDB.GetAllQuantumClasses(true)) {
          if (allAssemblies.Add(type.Assembly)) {
            foreach (Type assemblyType in type.Assembly.GetTypes()) {
              // Unlike AllClasses, abstract classes are left out here.
              if (assemblyType.IsClass && assemblyType.IsAbstract == false) {
                yield return assemblyType;
              }
            }
          }
        }
      }
    }

    public static IEnumerable<Type> ConcreteClassesFromQuantumUnityDB {
      get {
        HashSet<Type> seenTypes = new HashSet<Type>();
        foreach (Type type in QuantumUnityDB.GetAllQuantumClasses(true)) {
          // Repeated types are dropped, and the first-seen order is kept.
          if (seenTypes.Add(type)) {
            yield return type;
          }
        }
      }
    }

    public static IEnumerable<QTuple<Type, T>> GetAttributes<T>()
      where T : Attribute {
      foreach (var type in AllClasses) {
        // This gives null when T is not applied, so classes without it are skipped.
        var attribute = type.GetCustomAttribute<T>();
        if (attribute != null) {
          yield return new QTuple<Type, T>(type, attribute);
        }
      }
    }

    public static IEnumerable<QTuple<Type, T>> GetAttributesConcrete<T>()
      where T : Attribute {
      foreach (var type in ConcreteClasses) {
        var attribute = type.GetCustomAttribute<T>();
        if (attribute != null) {
          yield return new QTuple<Type, T>(type, attribute);
        }
      }
    }
  }
}
