namespace Quantum 
{
  using static Log;

  public static class Utils 
  {
    #region System Helpers

    /// <summary>
    /// Checks whether systems are enabled or not.
    /// /// Usage:
    /// public unsafe override void Update(Frame f, ref Snake filter)
    /// {
    ///    if (!Utils.SystemsEnabled(f))
    ///      return;
    /// </summary>
    /// <returns>False if the global map has not loaded yet, true otherwise.</returns>
    public static unsafe bool SystemsEnabled(Frame frame)
    {
      // Systems that update before the global map finishes loading would read state that is not
      // set up yet, so callers return early while this is false.
      if (!frame.Global->LoadingFinished)
      {
        return false;
      }

      return true;
    }

    #endregion

    #region Utils

    /// <summary>
    /// Converts the provided data parameter into it's string representation.
    /// | Usage:
    /// string thing = Utils.ObjectToString<CameraShakeConfig>(cameraConfig);
    /// </summary>
    public static string ObjectToString<T>(T data)
    {
      // Logging does not stop execution, so a null argument still reaches data.GetType() below and
      // throws a NullReferenceException there.
      if (data == null)
      {
        Error("Null reference exception!" + nameof(data));
      }

      // The serializer is built from the runtime type of data, not from T, so a derived type is
      // written with all of its own fields.
      var xml = new System.Xml.Serialization.XmlSerializer(data.GetType());
      using (var writer = new System.IO.StringWriter())
      {
        xml.Serialize(writer, data);
        return writer.ToString();
      }
    }

    /// <summary>
    /// Converts the provided serialized data into an object of type T.
    /// | Usage:
    /// var cameraConfig = Utils.StringToObject<CameraShakeConfig>(thing);
    /// </summary>
    public static T StringToObject<T>(string data)
    {
      // Unlike ObjectToString, this builds the serializer from T, so the XML must have been
      // written for T or a type the serializer can read as T.
      System.Xml.Serialization.XmlSerializer xml = new System.Xml.Serialization.XmlSerializer(typeof(T));
      using (var reader = new System.IO.StringReader(data))
      {
        return (T)xml.Deserialize(reader);
      }
    }

    /// <summary>
    /// Prints out the error message in the console and in the simulation.
    /// Should be used for all generic errors, not specific errors.
    /// </summary>
    /// <param name="frame">Current simulation frame.</param>
    /// <param name="errorMessage">The error message.</param>
    public static void PrintError(Frame frame, string errorMessage)
    {
      //Get the class and method name that called the function.
      var st = new System.Diagnostics.StackTrace();
      var markup = "<color=red>IMPORTANT NOTICE: </color>";
      // Frame 1 of the stack trace is the method that called PrintError, which is the caller the
      // log line names.
      var methodInfo = st.GetFrame(1).GetMethod();
      // A method with no declaring type gives an empty class name rather than throwing.
      var className = methodInfo.DeclaringType?.Name ?? "";
      var methodName = methodInfo?.Name ?? "";

      Error(markup + " " + errorMessage + " Caller: " + className + "." + methodName);
      // The event goes out on every frame that calls this, including predicted ones, unlike
      // PrintCustomLogMessage which limits itself to verified frames.
      frame.Events.DebugAlert(errorMessage);
    }

    /// <summary>
    /// Raises a custom log message event, only on verified frames.
    /// </summary>
    /// <param name="frame">Current Frame.</param>
    /// <param name="message">The message to be logged.</param>
    public static void PrintCustomLogMessage(Frame frame, string message)
    {
      // Predicted frames can be rolled back and run again, so raising the event only on verified
      // frames keeps one message per real step.
      if (frame.IsVerified)
      {
        frame.Events.CustomLogMessage(message);
      }
    }

    #endregion
  }
}
