using belreren.Classes.DataBaseHelpers;

public partial class MainWindow
{
    /// <summary>The account info held for the player's refresh (Ctrl+F7).</summary>
    public static CloudDb CloudDb { get; } = new CloudDb();
}
