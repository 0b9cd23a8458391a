/// <summary>
/// The kind of match a scene holds (SceneInfo.matchType); no code reads a value.
/// </summary>
public enum MatchType
{
}
