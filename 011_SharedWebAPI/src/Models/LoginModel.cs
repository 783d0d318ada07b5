/*
 * Holds a username, a password and a remember-me flag as plain settable properties. Nothing here
 * checks the values, so either string may be null or empty, and RememberMe defaults to false.
 */
using System.ComponentModel.DataAnnotations;

namespace SharedWebAPI.Models
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class LoginModel
    {
        private string username;

        public string Username
        {
            get
            {
                return this.username;
            }
            set
            {
                this.username = value;
            }
        }

        private string password;

        public string Password
        {
            get
            {
                return this.password;
            }
            set
            {
                this.password = value;
            }
        }

        private bool rememberMe;

        public bool RememberMe
        {
            get
            {
                return this.rememberMe;
            }
            set
            {
                this.rememberMe = value;
            }
        }
    }
}
