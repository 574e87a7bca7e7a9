/*
 * Small array helpers: Map builds a new array by applying a function to each list item in order,
 * and Slice copies a leading run of items.
 */
namespace Quantum {
  using System;
  using System.Collections.Generic;

  public static class ArrayUtils {
    public static TResult[] Map<T, TResult>(IList<T> items, Func<T, TResult> map) {
      var result = new TResult[items.Count];
      for (Int32 i = 0; i < result.Length; ++i) {
        result[i] = map(items[i]);
      }
      return result;
    }

    /// <summary>
    /// Copies the first count items into a new array.
    /// </summary>
    public static T[] Slice<T>(T[] items, Int32 count) {
      // A count above items.Length makes Array.Copy throw.
      var result = new T[count];
      Array.Copy(items, result, count);
      return result;
    }
  }
}
