/// <summary>
/// The four directions a swipe maps to, passed to a manager's Move.
/// </summary>
public enum MoveDriection
{
    Up,
    Down,
    Left,
    Right
}
