/*
 * Login token with its expiration and the business, user, client and deposit ids, plus optional
 * user name, company, API version and database name.
 */
using System;

namespace AlvoTia.Models
{
    public class TokenModel
    {
        public string token { get; set; }
        public DateTime expiration { get; set; }
        public int businessId { get; set; }
        public int userId { get; set; }
        public int clientId { get; set; }
        public int depositId { get; set; }
        public string? nombreUsuario { get; set; }
        public string? empresa { get; set; }
        public string? apiVersion { get; set; }
        public string? basedatos { get; set; }
    
    }
}
