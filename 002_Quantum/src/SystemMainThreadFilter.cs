/*
 * Base class for systems that handle one filter struct per matching entity. The sealed Update
 * walks the frame's FilterStruct iterator for T and calls the abstract per-entity Update with each
 * filled struct.
 */
namespace Quantum
{
  public abstract unsafe class SystemMainThreadFilter<T> : SystemMainThread where T : unmanaged
  {
    public abstract void Update(Frame f, ref T filter);

    public virtual bool UseCulling
    {
      get { return true; }
    }

    public sealed override void Update(Frame f)
    {
      var iterator = f.Unsafe.FilterStruct<T>(default(ComponentSet), default(ComponentSet));
      // Culling is on by default; subclasses override UseCulling to turn it off.
      iterator.UseCulling = UseCulling;
      // A single struct is reused, and Next overwrites it for each entity.
      T filter = default(T);
      while (iterator.Next(&filter))
      {
        Update(f, ref filter);
      }
    }
  }
}
