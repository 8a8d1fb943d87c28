/*
 * Describes a storage location: number, name, code, order, capacity, picking flag, row, column,
 * height, dimensions and control flags.
 */
namespace AlvoTia.DTOs.DTOBaseModels
{
    public class UbicacionArticuloDTO
    {
        public int numero { get; set; }
        public string nombre { get; set; }
        public string codigo { get; set; }
        /// <summary>
        /// Most fields here are nullable, but the matching ones in UbicacionArticuloModel are not,
        /// so mapping between them must pick a value for null; sinuso has no counterpart there.
        /// </summary>
        public short? orden { get; set; }
        public int? capaci { get; set; }
        public short? picking { get; set; }
        public string fila { get; set; }
        public string columna { get; set; }
        public string altura { get; set; }
        public int? hilo { get; set; }
        public int? ancho { get; set; }
        public int? alto { get; set; }
        public int? fondo { get; set; }
        public short? sinCtrl { get; set; }
        public bool? sinuso { get; set; }
    }
}
