/*
 * Login response, filled with user name and token by LoginController after a successful check.
 */
namespace DalneTec.Online.Api.Models
{
    public class UserViewModel
    {
        public string Username { get; set; }
        public string Token { get; set; }
        public string Response { get; set; }
    }
}
