namespace Haptic {
  /// <summary>
  /// The kind of haptic feedback that HapticPlugin.Generate is asked for; no caller names one yet.
  /// </summary>
  public enum FeedBackType {
  }
}
