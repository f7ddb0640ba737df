/*
 * Handles sign-in. The broker checks the submitted credentials, and unless it answers Fail or
 * Unavailable, a signed token is issued for the user name. Both outcomes return 200 with a
 * UserViewModel, so callers must read Response to tell them apart.
 */
using DalneTec.Online.Api.Models;
using DalneTec.Online.Api.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace DalneTec.Online.Api.Controllers
{
    public class LoginController : BaseController
    {
        private readonly IJwtGenerator _iJwtGenerator;

        public LoginController(IJwtGenerator jwtGenerator)
        {
            _iJwtGenerator = jwtGenerator;
        }

        [HttpPost]
        [AllowAnonymous]
        public IActionResult LoginUser([FromBody] LoginUser loginUser)
        {
            // Only the two strings tested below count as a rejection, so any other Response value,
            // null included, leads to a token being issued.
            var userViewModel = _broker.ValidateUserSettings(loginUser);

            if (userViewModel.Response == "Fail" || userViewModel.Response == "Unavailable")
            {
                return Ok(userViewModel);
            }

            var token = _iJwtGenerator.CreateToken(loginUser);
            userViewModel.Username = loginUser.Username;
            userViewModel.Token = token;
            
            return Ok(userViewModel);         
        }

        [HttpGet]
        public IActionResult LogoutUser()
        {
            return Ok();
        }


        [HttpPost]
        [AllowAnonymous]
        public string GetLoginClientId()
        {
            return _broker.GetClientId();
        }
    }
}
