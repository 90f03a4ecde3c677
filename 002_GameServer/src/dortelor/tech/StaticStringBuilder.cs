using System.Text;
using GameServer;
using GameServer.Util;

namespace dortelor.tech {
// a static version of the StringBuilder, that is .Length zeroed at Init() before it returns, to avoid constant gc of StringBuilders.
// the initial capacity is controlled by StringBuilder's initial capacity.
public static class StaticStringBuilder {
  
  // a static version of the StringBuilder, that is .Length zeroed at Init() before it returns, to avoid constant gc of StringBuilders.
  // the initial capacity is controlled by StringBuilder's initial capacity.
  private static StringBuilder _instance
    = new System.Text.StringBuilder(); // 'capacity' defaults to 16

  /// <summary>
  /// Every call returns the same builder and clears text left by the previous caller, so take the
  /// result before calling again. Not for use from several threads at once.
  /// </summary>
  public static StringBuilder Init() {
    _instance.Length = 0;
    return _instance;
  }

}

} // namespace dortelor.tech
