
/*
 * A logging contract that takes any number of objects per Error or Info call, plus a Flush.
 */
namespace AlveFen.Common.App {
  public interface ILogger {
    void Error(params object[] messages);
    void Flush();
    void Info(params object[] messages);
  }
}
