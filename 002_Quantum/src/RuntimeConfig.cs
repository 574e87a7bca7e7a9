/*
 * Converts game start settings to and from bytes through one Serialize method that writes or reads
 * depending on the BitStream mode set by ToByteArray or FromByteArray. Both sides must move the
 * fields in the same fixed order.
 */
using Photon.Deterministic;
using System;

namespace Quantum {
  [Serializable]
  public class RuntimeConfig {
    public Int32       Seed;
    public AssetRefMap Map;
    public AssetRefSimulationConfig SimulationConfig;
    public FP IntroAnimationDuration;

    public void Serialize(BitStream stream) {
      stream.Serialize(ref Seed);
      // Asset references travel as their raw GUID values, so Map and SimulationConfig are rebuilt
      // on read from those values alone.
      stream.Serialize(ref Map.Id.Value);
      stream.Serialize(ref SimulationConfig.Id.Value);

      SerializeUserData(stream);
    }

    [Inspector.Header("Core")]
    public bool IsEditor;
    public bool OnlineActive;
    public string StageID;
    public string DefaultSpawnPointID;
    public MatchRules MatchRules;
    
    private void SerializeUserData(BitStream stream) {
      stream.Serialize(ref IsEditor);
      stream.Serialize(ref OnlineActive);
      stream.Serialize(ref StageID);
      stream.Serialize(ref DefaultSpawnPointID);
      OnSerializeUserData(stream);
      
      // MatchRules is sent as one string from Utils.ObjectToString and parsed back on read, after
      // all other fields.
      if (stream.Writing)
      {
	      stream.WriteString(Utils.ObjectToString(MatchRules));
      }
      else if (stream.Reading)
      {
	      MatchRules = Utils.StringToObject<MatchRules>(stream.ReadString());
      }
    }
    
    public static byte[] ToByteArray(RuntimeConfig config, Int32 arrayCapacity = 1024 * 8) {
      var stream = new BitStream(new byte[arrayCapacity]);
      stream.Writing = true;
      config.Serialize(stream);
      return stream.ToArray();
    }

    public static RuntimeConfig FromByteArray(Byte[] data) {
      var stream = new BitStream(data);
      stream.Reading = true;
      var conf = new RuntimeConfig();
      conf.Serialize(stream);
      return conf;
    }

    private void OnSerializeUserData(BitStream stream) {
      stream.Serialize(ref IntroAnimationDuration);
    }
  }
}
