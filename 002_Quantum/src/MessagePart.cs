/*
 * One part of a message, either literal text or an entity variable, as chosen by MessagePartType.
 */
using System;

namespace Quantum
{
  [Serializable]
  public struct MessagePart
  {
    public MessagePartType      MessagePartType;

    /// <summary>
    /// Every value stores both Text and Variable; DrawIf only decides which one the inspector
    /// draws.
    /// </summary>
    [Inspector.DrawIf("MessagePartType", (long)MessagePartType.Text)]
    public string               Text;

    [Inspector.DrawIf("MessagePartType", (long)MessagePartType.Variable)]
    [DrawWithLabel]
    public EntityVariable       Variable;
  }
  
  public enum MessagePartType
  {
    Text,
    Variable
  }
}
