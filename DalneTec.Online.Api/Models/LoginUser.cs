/*
 * Login request body. Both fields are required and capped at 20 and 25 characters, and
 * [ApiController] answers a violation with 400.
 */
using System.ComponentModel.DataAnnotations;

namespace DalneTec.Online.Api.Models
{
    public class LoginUser
    {
        [Required]
        [StringLength(20)]
        public string Username { get; set; }

        [Required]
        [StringLength(25)]
        public string Password { get; set; }
    }
}
