namespace Quest.MaintenancePlan.Interfaces.Base
{
    /// <summary>
    /// Where and how a connection logs in.
    /// </summary>
    public interface IBaseConnection
    {
        string ServerName { get; set; }
        bool WinAuthentication { get; set; }
        string Login { get; set; }
        string Password { get; set; }
        string Database { get; set; }
    }
}
