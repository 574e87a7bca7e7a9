/*
 * As flag values, Any combines both databases and Default equals AssetDB.
 */
namespace Quantum {
  using System;

  [Flags]
  public enum DatabaseType {
    AssetDB = 1,
    DynamicDB = 2,
    Any = AssetDB | DynamicDB,
    Default = AssetDB
  }
}
