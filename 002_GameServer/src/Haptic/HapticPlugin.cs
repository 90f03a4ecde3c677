/*
 * Haptics do nothing here: Generate ignores its type, and IsSupported reports false.
 */
using UnityEngine;

namespace Haptic {
  public static class HapticPlugin {
    static public void Generate(FeedBackType type) {
    }
    static public bool IsSupported() {
      return false;
    }
  }
}
