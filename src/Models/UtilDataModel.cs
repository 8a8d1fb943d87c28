/*
 * Holds the TokenModel fields together with the server url and the login alias, user, password and
 * user type, so one object carries both session and login values.
 */
namespace AlvoTia.Models
{
    public class UtilDataModel
    {
        public int businessId { get; set; }
        public string token { get; set; }
        public DateTime expiration { get; set; }
        public int userId { get; set; }
        public int clientId { get; set; }
        public int depositId { get; set; }
        public string url { get; set; }
        public string? nombreUsuario { get; set; }
        public string? empresa { get; set; }
        public string? apiVersion { get; set; }
        public string? basedatos { get; set; }
        public string? alias { get; set; }
        public string? user { get; set; }
        public string? password { get; set; }
        public int userType { get; set; }
    }
}
