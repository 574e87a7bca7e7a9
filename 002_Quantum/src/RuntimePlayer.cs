/*
 * Converts one player's start data to and from bytes: ToByteArray and FromByteArray set the
 * BitStream direction, and the shared Serialize path moves PlayerIndex, then PlayerSettings, in
 * that order.
 */
using Photon.Deterministic;
using System;

namespace Quantum {
  /// <summary>
  /// Provides all the information about a Player.
  /// </summary>
  [Serializable]
  public class RuntimePlayer {
    [Inspector.HideInInspector]
    public int PlayerIndex;
    public PlayerSettings PlayerSettings = new PlayerSettings();
    
    public void Serialize(BitStream stream) {
      SerializeUserData(stream);
    }

    private void SerializeUserData(BitStream stream) {
      stream.Serialize(ref PlayerIndex);

      if (stream.Writing)
      {
	      stream.WriteString(Utils.ObjectToString(PlayerSettings));
      }
      else if (stream.Reading)
      {
	      // On read, the default PlayerSettings from the field initializer is replaced by the
	      // object parsed from the string that ToByteArray wrote.
	      PlayerSettings = Utils.StringToObject<PlayerSettings>(stream.ReadString());
      }
    }
    
    public static byte[] ToByteArray(RuntimePlayer player, Int32 arrayCapacity = 1024 * 8) {
      var stream = new BitStream(new byte[arrayCapacity]);
      stream.Writing = true;
      player.Serialize(stream);
      return stream.ToArray();
    }

    public static RuntimePlayer FromByteArray(Byte[] data) {
      var stream = new BitStream(data);
      stream.Reading = true;
      var player = new RuntimePlayer();
      player.Serialize(stream);
      return player;
    }
  }
}
