/// <summary>
/// Holds per-platform build strings for Android, iOS and WebGL, plus a client version string
/// defaulting to 2.0.0.
/// </summary>
public class BuildDefinitions {
  public string androidBuild;
  public string iOSBuild;
  public string webGLBuild;
  public string clientVersion = "2.0.0";
}
