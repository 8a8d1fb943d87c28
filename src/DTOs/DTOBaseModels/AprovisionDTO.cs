/*
 * Groups a start and end location number with a header of provisioning items.
 */
namespace AlvoTia.DTOs.DTOBaseModels
{
    public class AprovisionDTO
    {
        public int ubicacionInicial {  get; set; }
        public int ubicacionFinal { get; set; }
        public CabeceraAprovisionModelDTO articulos { get; set; }
    }
}
