/*
 * Location record with the fields of UbicacionArticuloDTO except sinuso, all non-nullable here, so
 * converting from the DTO must choose a value for each null field.
 */
namespace AlvoTia.Models
{
    public class UbicacionArticuloModel
    {
        public int Numero { get; set; }
        public string Nombre { get; set; }
        public string Codigo { get; set; }
        public short Orden { get; set; }
        public int Capaci { get; set; }
        public short Picking { get; set; }
        public string Fila { get; set; }
        public string Columna { get; set; }
        public string Altura { get; set; }
        public int Hilo { get; set; }
        public int Ancho { get; set; }
        public int Alto { get; set; }
        public int Fondo { get; set; }
        public short SinCtrl { get; set; }
    }
}
