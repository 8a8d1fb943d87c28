/*
 * Response with a list of orders; pedidos has no initializer and stays null until set.
 */
using AlvoTia.DTOs.DTOBaseModels;
using AlvoTia.Models;
using System.Collections.Generic;

namespace AlvoTia.DTOs
{
    public class ObtenerCabeceraPedidosResponseDTO : ResponseModelDTO
    {
        public List<PedidoModel> pedidos { get; set; }
    }
}
