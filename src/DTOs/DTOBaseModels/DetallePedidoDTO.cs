/*
 * Describes one order detail line: ordered and prepared quantities, product code, description,
 * location, state and serialized product numbers.
 */
using System.Collections.Generic;

namespace AlvoTia.DTOs.DTOBaseModels
{
    public class DetallePedidoDTO
    {
        public int numint { get; set; }
        public string serial { get; set; }
        /// <summary>
        /// Starts at 0, not null, while cantPedida starts null.
        /// </summary>
        public int? cantPreparada { get; set; } = 0;
        public int? cantPedida { get; set; }
        public string codigo { get; set; }
        public string descri { get; set; }
        public string ubiProducto { get; set; }
        public int? pedido { get; set; }
        public string estado { get; set; }
        public string codigoUbi { get; set; }
        /// <summary>
        /// Empty list for each instance, so callers can add to it without a null check.
        /// </summary>
        public List<int> productosSerializados { get; set; } = new List<int>();
    }
}
