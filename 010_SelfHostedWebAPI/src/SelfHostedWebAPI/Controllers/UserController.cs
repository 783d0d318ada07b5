/*
 * Exposes user administration over HTTP by passing each request straight to the injected
 * UserService and returning its result. Every action inherits the "UserManagement" authorization
 * policy. Actions hold no state of their own, so they can be called in any order.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using SelfHostedWebAPI.Identity;
using SharedWebAPI.Models;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace SelfHostedWebAPI.Controllers
{
    [ApiController]
    [Authorize("UserManagement")]
    [Route("api/user")]
    [Obfuscation(ApplyToMembers = true)]
    public class UserController : ControllerBase
    {
        private readonly UserService _userService;
        public UserController(UserService userService)
        {
            _userService = userService;
        }

        /// <summary>
        /// A leading slash makes this route absolute, so it answers at /api/roles rather than under
        /// api/user. With no HTTP verb attribute, it matches any method.
        /// </summary>
        [Route("/api/roles")]
        public WebClaimDefinition[] Claims()
        {
            return _userService.GetClaims();
        }

        [HttpGet]
        public async Task<IEnumerable<UserDTO>> GetUsers([FromQuery] string filter = "")
        {
            var users = await _userService.GetUsers(filter);
            return users;
        }

        [HttpGet("{id}")]
        public async Task<UserDTO> GetUser([FromRoute] string id)
        {
            var user = await _userService.GetUser(id);
            return user;
        }

        [HttpPatch("{id}")]
        public async Task<UserDTO> EditUser([FromRoute] string id, [FromBody] UserDTO editedUser)
        {
            var updatedUser = await _userService.EditUser(id, editedUser);
            return updatedUser;
        }


        /// <summary>
        /// This is a PATCH on api/user itself, told apart from EditUser by having no {id} segment;
        /// both values come from the query string.
        /// </summary>
        [HttpPatch]
        public async Task<bool> EditPassword([FromQuery] string id, [FromQuery] string newPassword)
        {
            return await _userService.ChangePassword(id, newPassword);
        }


        [HttpPost]
        public async Task<UserDTO> CreateUser([FromBody] UserDTO user, [FromQuery] string password = "")
        {
            var newUser = await _userService.CreateUser(user, password);
            return newUser;
        }

        [HttpDelete("{id}")]
        public async Task<string> DeleteUser([FromRoute] string id)
        {
            await _userService.DeleteUser(id);
            // The message is returned only after DeleteUser completes without throwing.
            return I18N.UserDeleted();
        }


        // Send an activation link
        [HttpPost, Route("SendActivationLink")]
        public async Task<string> SendActivationLink(string email )
        {
            await _userService.SendActivationLink(email);
            return I18N.ActivationLinkSent();
        }
    }
}
