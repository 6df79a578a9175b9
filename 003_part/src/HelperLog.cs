using System.Runtime.InteropServices;

/** @file HelperLog.cs
 *  @brief Helper methods to deal with logging.
 *  @version 1.0
 */
public enum LogMode
{
  /// <summary>
  /// FileAndDebug is 0, so it is also the default for a LogMode that was never set, and the default
  /// argument of every method here.
  /// </summary>
  FileAndDebug = 0,
  FileOnly,
  DebugOnly
}

public static class VLog
{

  /** @fn vmLogInfo
   *  @brief Handle log entry of type "Info" according to the given target mode.
   *  @anchor vmLogInfo Declaration
   *  @param aMessageText Message to be written to target.
   *  @param aMode Target mode, either FileOnly, DebugOnly or FileAndDebug.
   */
  public static void vmLogInfo(string aMessageText, LogMode aMode = LogMode.FileAndDebug)
  {
    // A value outside the three named modes matches no case and returns without throwing.
    switch(aMode)
    {
      case LogMode.FileAndDebug:
        // In this mode every call throws, even for info messages, so callers must be ready to
        // catch ExternalException from any log call.
        throw new ExternalException(aMessageText);

      case LogMode.FileOnly:
        // File-only mode writes nothing and never throws, so the message is dropped.
        break;

      case LogMode.DebugOnly:
        // Info in debug-only mode returns quietly, unlike errors and warnings.
        break;
    }
  }

  /** @fn vmLogError
   *  @brief Handle log entry of type "Error" according to the given target mode.
   *  @anchor vmLogError Declaration
   *  @param aMessageText Message to be written to target.
   *  @param aMode Target mode, either FileOnly, DebugOnly or FileAndDebug.
   */
  public static void vmLogError(string aMessageText, LogMode aMode = LogMode.FileAndDebug)
  {
    switch(aMode)
    {
      case LogMode.FileAndDebug:
        throw new ExternalException(aMessageText);

      case LogMode.FileOnly:
        break;

      case LogMode.DebugOnly:
        throw new ExternalException(aMessageText);
    }
  }

  /** @fn vmLogWarning
   *  @brief Handle log entry of type "Warning" according to the given target mode.
   *  @anchor vmLogWarning Declaration
   *  @param aMessageText Message to be written to target.
   *  @param aMode Target mode, either FileOnly, DebugOnly or FileAndDebug.
   */
  public static void vmLogWarning(string aMessageText, LogMode aMode = LogMode.FileAndDebug)
  {
    switch(aMode)
    {
      case LogMode.FileAndDebug:
        throw new ExternalException(aMessageText);

      case LogMode.FileOnly:
        break;

      case LogMode.DebugOnly:
        throw new ExternalException(aMessageText);
    }
  }

}
