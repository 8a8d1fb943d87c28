/*
 * Has the same shape as HistorialCabeceraLecturasModel, but its date field is spelled fechaSubida,
 * so code that binds by name must use this spelling; it starts null.
 */
using System;

namespace AlvoTia.Models
{
    public class HistorialDetalleLecturasModel
    {
        public int Id { get; set; }
        public string? SerialId { get; set; }
        public string? Descri { get; set; }
        public string? CODABR { get; set; }
        public string? CODBAR { get; set; }
        public string? ProductId { get; set; }
        public int? Quantity { get; set; }
        public decimal? Weight { get; set; }
        public DateTime? fechaSubida { get; set; } = null;
    }
}
