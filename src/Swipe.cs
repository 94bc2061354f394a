/// <summary>
/// Directions a swipe can report; None is the default before matching.
/// </summary>
public enum Swipe
{
    None,
    Up,
    Down,
    Left,
    Right,
    UpLeft,
    UpRight,
    DownLeft,
    DownRight
}
