/// <summary>
/// The platform a build configuration targets.
/// </summary>
public enum CustomBuildTarget
{
	iPhone,
	Android
}
