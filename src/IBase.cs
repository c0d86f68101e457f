/// <summary>
/// The common base of the game's plain (non-scene) classes.
/// </summary>
public interface IBase
{
}
