/*
 * Login request: name, key, alias and client type, each marked Required.
 */
using System.ComponentModel.DataAnnotations;

namespace AlvoTia.Models
{
    public class UserLoginModel
    {
        [Required]
        public string nombre { get; set; }
        [Required]
        public string clave { get; set; }
        [Required]
        public string alias {  get; set; }
        /// <summary>
        /// Required on a non-nullable int always passes, because its default of 0 is never null.
        /// </summary>
        [Required]
        public int tipocliente {  get; set; }
    }
}
