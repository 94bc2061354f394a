/// <summary>
/// Screen cover identifiers; Length follows the last entry, so its value of 4 equals the cover
/// count.
/// </summary>
public enum ScreenCoverIDs
{
   Main,
   Scene,
   TopGlow,
   Vignette,
   Length
}
