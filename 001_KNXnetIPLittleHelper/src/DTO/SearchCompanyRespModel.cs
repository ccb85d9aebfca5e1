/*
 * One company match from a lookup, giving its numeric id and name.
 */
namespace KNXnetIPLittleHelper.DTO
{
    public class SearchCompanyRespModel
    {
        public int companyId { get; set; }
        public string companyName { get; set; }
    }
}
