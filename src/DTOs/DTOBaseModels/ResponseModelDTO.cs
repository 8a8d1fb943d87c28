/*
 * Base for responses: success starts true, errors starts null, and both properties are virtual.
 */
namespace AlvoTia.DTOs.DTOBaseModels
{
    public class ResponseModelDTO
    {
        public virtual bool success { get; set; } = true;
        public virtual ErrorDetailModelDTO errors { get; set; }
    }
}
