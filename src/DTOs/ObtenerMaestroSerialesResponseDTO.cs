/*
 * Response carrying serial master records; the seriales list starts empty rather than null for
 * each instance.
 */
using AlvoTia.DTOs.DTOBaseModels;
using AlvoTia.Models;
using System.Collections.Generic;

namespace AlvoTia.DTOs
{
    public class ObtenerMaestroSerialesResponseDTO : ResponseModelDTO
    {
        public List<MaestroSerialesModel> seriales { get; set; } = new List<MaestroSerialesModel>();
    }
}
