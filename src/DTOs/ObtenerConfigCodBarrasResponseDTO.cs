/*
 * Response carrying barcode configuration entries; the list starts empty rather than null for each
 * instance.
 */
using AlvoTia.DTOs.DTOBaseModels;
using AlvoTia.Models;
using System.Collections.Generic;

namespace AlvoTia.DTOs
{
    public class ObtenerConfigCodBarrasResponseDTO : ResponseModelDTO
    {
        public List<BarCodeConfigModel> ConfigCodigosBarra { get; set; } = new List<BarCodeConfigModel>();
    }
}
