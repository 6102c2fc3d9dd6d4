/*
 * Holds baked root-motion offsets for four clips in a static dictionary keyed by clip name, along
 * with the frame rate that ties frame indices to time. Nothing in the type reads the tables, so
 * callers index the arrays themselves.
 */
using System.Collections.Generic;
using R2API;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama {
  /// <summary>
  /// Frame i covers time i / 30 s, so frame 9 starts at 0.3 s. Its x, y and z values sit at indices
  /// 3i, 3i + 1 and 3i + 2.
  /// </summary>
  public static class HashiramaRootMotion {
    // Root-motion paths per clip, as flat x,y,z triples, one per frame.

    public const float framesPerSecond = 30f;
    /// <summary>
    /// Array length divided by 3 gives the frame count. dsh0l has 54 values, which is 18 frames or
    /// 0.6 s. Its frame 5 reads indices 15 to 17, giving (-0, 3, 0), where the second axis peaks.
    /// Values written as -0f compare equal to 0f. The indexer throws KeyNotFoundException for an
    /// unknown clip name; TryGetValue does not.
    /// </summary>
    public static readonly Dictionary<string, float[]> paths = new Dictionary<string, float[]> {
      { "cmr00", new float[] {-0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0.475f, -0f, -0f, 1.106f, -0f, -0f, 1.352f, -0f, -0f, 1.491f, -0f, -0f, 1.57f, -0f, -0f, 1.615f, -0f, -0f, 1.632f, -0f, -0f, 1.635f, -0f, -0f, 1.626f, -0f, -0f, 1.583f, -0f, -0f, 1.481f, -0f, -0f, 1.297f, -0f, -0f, 0.857f, -0f, -0f, 0.284f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f }},
      { "gol_aws0", new float[] {-0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, 0.291f, -0f, 0.626f, 0.275f, -0f, 0.777f, 0.23f, -0f, 0.916f, 0.16f, -0f, 1.046f, 0.069f, -0f, 1.167f, -0.037f, -0f, 1.282f, -0.157f, -0f, 1.392f, -0.284f, -0f, 1.499f, -0.415f, -0f, 1.604f, -0.546f, -0f, 1.709f, -0.672f, -0f, 1.816f, -0.789f, -0f, 1.926f, -0.894f, -0f, 2.041f, -0.998f, -0f, 2.169f, -1.114f, -0f, 2.313f, -1.237f, -0f, 2.467f, -1.363f, -0f, 2.624f, -1.487f, -0f, 2.78f, -1.604f, -0f, 2.927f, -1.71f, -0f, 3.062f, -1.801f, -0f, 3.176f, -1.872f, -0f, 3.265f, -1.917f, -0f, 3.323f, -1.933f, -0f, 3.343f, -1.933f, -0f, 3.343f, -1.933f, -0f, 3.343f, -1.933f, -0f, 3.343f, -1.933f, -0f, 3.343f, -1.933f, -0f, 3.343f, -1.933f, -0f, 3.343f, -1.933f, -0f, 3.343f, -1.933f, -0f, 3.343f, -1.933f, -0f, 3.343f, -1.933f, -0f, 3.343f, -1.933f, -0f, 3.343f, -1.933f, -0f, 3.343f, -1.933f, -0f, 3.343f, -1.933f, -0f, 3.343f, -1.933f, -0f, 3.343f, -1.933f, -0f, 3.343f, -1.933f, -0f, 3.343f, -1.933f, -0f, 3.343f, -1.933f, -0f, 3.343f, -1.933f, -0f, 3.343f, -1.933f, -0f, 3.343f, -1.933f, -0f, 3.343f, -1.933f, -0f, 3.343f, -1.933f, -0f, 3.343f, -1.933f, -0f, 3.343f, -1.933f, -0f, 3.343f, -1.933f, -0f, 3.343f, -1.933f, -0f, 3.343f }},
      { "awa0", new float[] {-0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, -0f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f, -0f, 0.161f, 0f }},
      { "dsh0l", new float[] {-0f,-0f,0f, -0f,0.603f,0f, -0f,1.806f,0f, -0f,2.7f,0f, -0f,2.959f,0f, -0f,3f,0f, -0f,2.433f,0f, -0f,1.2f,0f, -0f,-0f,0f, -0f,-0.838f,0f, -0f,-1.806f,0f, -0f,-2.792f,0f, -0f,-3.376f,0f, -0f,-3.498f,0f, -0f,-2.534f,0f, -0f,-0.987f,0f, -0f,-0f,0f, -0f,-0f,0f }},
    };
  }
}
