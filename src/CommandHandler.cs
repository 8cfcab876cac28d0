/// <summary>
/// Delegate type for a command handler that receives the command's arguments as an array of
/// strings.
/// </summary>
public delegate void CommandHandler(string[] args);
