/*
 * Stores one history reading: id, serial, description, two code fields, product id, quantity,
 * weight and fechaSubido, which starts null.
 */
using System;

namespace AlvoTia.Models
{
    public class HistorialCabeceraLecturasModel
    {
        public int Id { get; set; }
        public string? SerialId { get; set; }
        public string? Descri { get; set; }
        public string? CODABR { get; set; }
        public string? CODBAR { get; set; }
        public string? ProductId { get; set; }
        public int? Quantity { get; set; }
        public decimal? Weight { get; set; }
        public DateTime? fechaSubido { get; set; } = null;
    }
}
