/*
 * Response carrying locations as UbicacionArticuloDTO items; the list starts empty rather than
 * null for each instance.
 */
using AlvoTia.DTOs.DTOBaseModels;
using AlvoTia.Models;
using System.Collections.Generic;

namespace AlvoTia.DTOs
{
    public class ObtenerUbicacionesArticulosResponseDTO : ResponseModelDTO
    {
        public List<UbicacionArticuloDTO> ubicacionesarticulos { get; set; } = new List<UbicacionArticuloDTO>();
    }
}
