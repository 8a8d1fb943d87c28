/*
 * Wraps an AprovisionDTO payload and also inherits success and errors from ResponseModelDTO.
 */
using AlvoTia.DTOs.DTOBaseModels;
using AlvoTia.Models;

namespace AlvoTia.DTOs
{
    public class SubirAprovisionamientoRequestDTO : ResponseModelDTO
    {
        public AprovisionDTO aprovision { get; set; }
    }
}
