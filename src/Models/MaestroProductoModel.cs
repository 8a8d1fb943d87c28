/*
 * Product master record with codes, unit, a nullable flag and up to three pairs of pack number and
 * count.
 */
namespace AlvoTia.Models
{
    public class MaestroProductoModel
    {
        public string codigo { get; set; }
        public string descri { get; set; }
        public string codabr { get; set; }
        public string codbar { get; set; }
        public string unidad { get; set; }
        public bool? conser { get; set; }
        public string nropack1 { get; set; }
        /// <summary>
        /// The counts are non-nullable ints, so an unset slot reads 0, the same as an explicit
        /// zero.
        /// </summary>
        public int cantxpack1 { get; set; }
        public string nropack2 { get; set; }
        public int cantxpack2 { get; set; }
        public string nropack3 { get; set; }
        public int cantxpack3 { get; set; }
    }
}
