/*
 * Order header: internal number, separate nullable date and time, document type and number, line
 * and product counts, and state.
 */
using System;

namespace AlvoTia.Models
{
    public class PedidoModel
    {
        public int numint { get; set; }
        public DateTime? fecha { get; set; }
        public DateTime? hora { get; set; }
        public string? compro { get; set; }
        public string? nrocom {  get; set; }
        public int? lineas {  get; set; }
        public int? productos {  get; set; }
        public string? estado { get; set; }
    }
}
