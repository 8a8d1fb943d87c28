/*
 * Response carrying order detail lines; the list starts empty rather than null.
 */
using AlvoTia.DTOs.DTOBaseModels;
using System.Collections.Generic;

namespace AlvoTia.DTOs
{
    public class ObtenerDetallePedidoResponseDTO : ResponseModelDTO
    {
        public List<DetallePedidoDTO> detallePedido { get; set; } = new List<DetallePedidoDTO>();
    }
}
