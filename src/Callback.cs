/// <summary>
/// A parameterless callback.
/// </summary>
public delegate void Callback();
