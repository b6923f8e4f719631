/*
 * Body DoLoginAsync posts to "Authentication": Token is the registration token parsed as a Guid,
 * and IdentityToken comes from RestClientBase.OpenIdToken.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace SyncServer.Contracts.Dtos
{
    public class Login
    {
        [Required(ErrorMessage = "UserId Required")]
        public Guid UserId { get; set; }

        [Required(ErrorMessage = "Token Required")]
        public Guid Token { get; set; }

        public string IdentityToken { get; set; }
    }
}
