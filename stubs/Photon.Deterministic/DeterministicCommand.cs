// Stand-in for the deterministic library: commands (one-off player messages that travel as rpc
// bytes beside the input), their factories and the serializer that packs them.
using System;
using System.Collections.Generic;

namespace Photon.Deterministic {
  /// <summary>
  /// Makes and takes back instances of one command type.
  /// </summary>
  public interface IDeterministicCommandFactory {
    Type CommandType { get; }
    DeterministicCommand GetCommandInstance();
    void DisposeCommandInstance(DeterministicCommand command);
  }

  /// <summary>
  /// A command instance is also the factory of its own type: it makes instances through the type's
  /// parameterless constructor and keeps one disposed instance for reuse.
  /// </summary>
  public abstract class DeterministicCommand : IDeterministicCommandFactory {
    DeterministicCommand _spare;

    public abstract void Serialize(BitStream stream);

    Type IDeterministicCommandFactory.CommandType => GetType();

    DeterministicCommand IDeterministicCommandFactory.GetCommandInstance() {
      var command = _spare ?? (DeterministicCommand)Activator.CreateInstance(GetType(), true);
      _spare = null;
      return command;
    }

    void IDeterministicCommandFactory.DisposeCommandInstance(DeterministicCommand command) {
      _spare = command;
    }
  }

  /// <summary>
  /// Factory that reuses disposed instances of T.
  /// </summary>
  public class DeterministicCommandPool<T> : IDeterministicCommandFactory where T : DeterministicCommand, new() {
    readonly Stack<T> _pool = new Stack<T>();

    public Type CommandType => typeof(T);

    public DeterministicCommand GetCommandInstance() {
      return _pool.Count > 0 ? _pool.Pop() : new T();
    }

    public void DisposeCommandInstance(DeterministicCommand command) {
      _pool.Push((T)command);
    }
  }

  /// <summary>
  /// Packs a command as its factory index (in registration order) followed by its own Serialize
  /// output, and unpacks it through the same factories. Both sides must register the same list.
  /// </summary>
  public class DeterministicCommandSerializer {
    readonly List<IDeterministicCommandFactory> _factories = new List<IDeterministicCommandFactory>();
    readonly Dictionary<Type, Int32>            _indices   = new Dictionary<Type, Int32>();

    public DeterministicCommandSerializer(IEnumerable<IDeterministicCommandFactory> factories) {
      foreach (var factory in factories) {
        // A type registered twice keeps its first factory.
        if (_indices.ContainsKey(factory.CommandType) == false) {
          _indices.Add(factory.CommandType, _factories.Count);
          _factories.Add(factory);
        }
      }
    }

    public Byte[] PackCommand(DeterministicCommand command) {
      if (_indices.TryGetValue(command.GetType(), out var index) == false) {
        throw new InvalidOperationException($"Command type {command.GetType()} has no registered factory");
      }
      var stream = new BitStream(64);
      stream.WriteInt(index);
      command.Serialize(stream);
      return stream.ToArray();
    }

    public DeterministicCommand UnpackCommand(Byte[] data) {
      var stream  = new BitStream(data);
      var index   = stream.ReadInt();
      if (index < 0 || index >= _factories.Count) {
        throw new InvalidOperationException($"Command factory index {index} is not registered");
      }
      var command = _factories[index].GetCommandInstance();
      command.Serialize(stream);
      return command;
    }

    /// <summary>
    /// Gives an unpacked command back to its factory.
    /// </summary>
    public void DisposeCommand(DeterministicCommand command) {
      if (_indices.TryGetValue(command.GetType(), out var index)) {
        _factories[index].DisposeCommandInstance(command);
      }
    }
  }
}
