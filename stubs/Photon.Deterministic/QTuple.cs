// Stand-in for the deterministic library: a plain two-item value tuple.
using System;

namespace Photon.Deterministic {
  public static class QTuple {
    public static QTuple<T0, T1> Create<T0, T1>(T0 item0, T1 item1) => new QTuple<T0, T1>(item0, item1);
  }

  [Serializable]
  public struct QTuple<T0, T1> {
    public T0 Item0;
    public T1 Item1;

    public QTuple(T0 item0, T1 item1) {
      Item0 = item0;
      Item1 = item1;
    }
  }
}
