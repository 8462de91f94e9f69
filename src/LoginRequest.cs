namespace QuariNor
{
    /// <summary>
    /// User name and password for the service's login.
    /// </summary>
    public class LoginRequest
    {
        public string username { get; set; }
        public string password { get; set; }

        public LoginRequest(string username, string password)
        {
            this.username = username;
            this.password = password;
        }
    }
}
