/// <summary>
/// Numeric codes for kinds of server user; ServerMC and ServerMAP share the value 4.
/// </summary>
public class UserType
{
    public const int ServerUI = 1;
    public const int ServerClient = 2;
    public const int ServerLog = 3;
    public const int ServerMC = 4;
    public const int ServerMAP = 4;
}
