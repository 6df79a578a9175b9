using System;
using System.IO;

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
    vmWrite("Info", aMessageText, aMode);
  }

  /** @fn vmLogError
   *  @brief Handle log entry of type "Error" according to the given target mode.
   *  @anchor vmLogError Declaration
   *  @param aMessageText Message to be written to target.
   *  @param aMode Target mode, either FileOnly, DebugOnly or FileAndDebug.
   */
  public static void vmLogError(string aMessageText, LogMode aMode = LogMode.FileAndDebug)
  {
    vmWrite("Error", aMessageText, aMode);
  }

  /** @fn vmLogWarning
   *  @brief Handle log entry of type "Warning" according to the given target mode.
   *  @anchor vmLogWarning Declaration
   *  @param aMessageText Message to be written to target.
   *  @param aMode Target mode, either FileOnly, DebugOnly or FileAndDebug.
   */
  public static void vmLogWarning(string aMessageText, LogMode aMode = LogMode.FileAndDebug)
  {
    vmWrite("Warning", aMessageText, aMode);
  }

  private static readonly object m_lock = new object();

  /// <summary>
  /// Writes one line (time, level, message): FileOnly appends it to log/log.txt under the working
  /// directory, DebugOnly writes it to standard error, FileAndDebug does both. A value outside the
  /// three named modes matches no case and writes nothing.
  /// </summary>
  private static void vmWrite(string aLevel, string aMessageText, LogMode aMode)
  {
    string line = string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}: {2}", DateTime.Now, aLevel, aMessageText);
    lock(m_lock)
    {
      switch(aMode)
      {
        case LogMode.FileAndDebug:
          vmWriteFile(line);
          Console.Error.WriteLine(line);
          break;

        case LogMode.FileOnly:
          vmWriteFile(line);
          break;

        case LogMode.DebugOnly:
          Console.Error.WriteLine(line);
          break;
      }
    }
  }

  private static void vmWriteFile(string aLine)
  {
    string folder = Path.Combine(Directory.GetCurrentDirectory(), "log");
    Directory.CreateDirectory(folder);
    File.AppendAllText(Path.Combine(folder, "log.txt"), aLine + Environment.NewLine);
  }

}
