/*
 * One entry of the device window's project filter.
 */
namespace KNXnetIPLittleHelper.Model
{
    public class ProjectInfo
    {
        public int ProjectId { get; set; }
        public string ProjectName { get; set; }
        public string ProjectCode { get; set; }
    }
}
