/*
 * Response carrying product master records; the list starts empty rather than null for each
 * instance.
 */
using AlvoTia.DTOs.DTOBaseModels;
using AlvoTia.Models;
using System.Collections.Generic;

namespace AlvoTia.DTOs
{
    public class ObtenerMaestroProductoResponseDTO : ResponseModelDTO
    {
        public List<MaestroProductoModel> maestroproductos { get; set; } = new List<MaestroProductoModel>();
    }
}
